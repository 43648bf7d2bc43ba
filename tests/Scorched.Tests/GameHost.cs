using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Scorched.Tests
{
    /// <summary>
    /// Tests that need the game share this collection, so they never run at the same time.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    /// <summary>
    /// Starts the real game once, as Program does, on a thread of its own under the X display that
    /// the test command provides. Test code runs inside the game's loop, between frames; input
    /// comes from xdotool, as a player's would.
    /// </summary>
    public static class GameHost
    {
        static readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        static Thread thread;

        public static global::Scorched.Scorched Game { get; private set; }

        /// <summary>
        /// Runs queued test code at the end of each update.
        /// </summary>
        class Pump : GameComponent
        {
            public Pump(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                frames++;
                while (work.TryDequeue(out Action next))
                    next();
            }
        }

        /// <summary>
        /// Runs the action on the game's thread between two frames and rethrows what it throws.
        /// </summary>
        public static void Run(Action action)
        {
            lock (work)
            {
                if (thread == null)
                {
                    thread = new Thread(() =>
                    {
                        Game = new global::Scorched.Scorched();
                        Game.Components.Add(new Pump(Game));
                        Game.Run();
                    });
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            ExceptionDispatchInfo failure = null;
            var done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { action(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "the game stopped running");
            failure?.Throw();
        }

        public static T Get<T>(Func<T> read)
        {
            T value = default;
            Run(() => value = read());
            return value;
        }

        /// <summary>
        /// Lets the game run until the condition, read between frames, holds.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!Get(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "the game never reached the expected state");
                Thread.Sleep(20);
            }
        }

        static long frames;

        /// <summary>
        /// Lets the game run the given number of frames. Call it from the test, not inside Run.
        /// </summary>
        public static void Frames(int count)
        {
            long end = Get(() => frames) + count;
            Until(() => frames >= end);
        }

        /// <summary>
        /// Clicks at a point of the window as a player does: the pointer moves there, the button
        /// goes down, then up, each seen by the game in a frame of its own.
        /// </summary>
        public static void Click(int x, int y)
        {
            Xdotool("mousemove --window " + WindowId + " " + x + " " + y);
            Frames(2);
            Press(() => { });
        }

        /// <summary>
        /// Presses the button at one point, moves to another while holding it, and releases it.
        /// </summary>
        public static void Drag(int x, int y, int toX, int toY)
        {
            Xdotool("mousemove --window " + WindowId + " " + x + " " + y);
            Frames(2);
            Press(() => Xdotool("mousemove_relative --sync -- " + (toX - x) + " " + (toY - y)));
        }

        static void Press(Action whileDown)
        {
            Xdotool("mousedown 1");
            Until(() => global::Scorched.Scorched.MouseState.LeftButton == ButtonState.Pressed);
            whileDown();
            Frames(2);
            Xdotool("mouseup 1");
            Until(() => global::Scorched.Scorched.MouseState.LeftButton == ButtonState.Released);
        }

        /// <summary>
        /// Presses and releases each key (X key names such as a, space, BackSpace, Return); they go
        /// to the window under the pointer.
        /// </summary>
        public static void Keys(params string[] keys)
        {
            foreach (string key in keys)
            {
                Xdotool("keydown " + key);
                Frames(2);
                Xdotool("keyup " + key);
                Frames(2);
            }
        }

        static string windowId;

        static string WindowId
        {
            get { return windowId ??= Xdotool("search --name .").Split('\n')[0]; }
        }

        static string Xdotool(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }
    }
}
