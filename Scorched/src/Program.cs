
namespace Scorched
{
    /// <summary>
    /// Entry point; the using block disposes the game when Run returns.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Scorched game = new Scorched())
            {
                game.Run();
            }
        }
    }
}
