/*
 * Handles background music and sound effects through static state. Setup loads a playlist and two
 * special songs and shuffles the playlist. StartMusic and PlayScoreMusic either play at once or,
 * if something is playing, set the next song in currentSong and start a fade-out. Update must run
 * every frame: it lowers the volume during a fade and then starts the queued song, starts the next
 * playlist song whenever music is on and the player has stopped, and disposes sound instances that
 * have finished. Every PlaySound instance is kept in a list until Update sees it stopped.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Scorched.Conf;
using System.Collections.Generic;
using Scorched.Hud;
using Scorched.GameStates;
using Scorched.Actors;

namespace Scorched.Audio
{
    /// <summary>
    /// Contains all the methods for playing sounds 
    /// </summary>
    public static class AudioPlayer
    {
        /// <summary>
        /// Live sound-effect instances, held so Update can refresh 3D sound and dispose each
        /// instance when it stops.
        /// </summary>
        static List<SoundItem> sounds = new List<SoundItem>();
        static List<Song> songs = new List<Song>();
        static Song introMusic;
        static Song scoreMusic;
        /// <summary>
        /// Position in the shuffled playlist. StartMusic increments it before use, so -1 means the
        /// next song is at index 0.
        /// </summary>
        static int currentSongIndex = 0;
        static Song lastSong = null;
        /// <summary>
        /// The song playing now, or the one to start when the current fade ends. Null after a
        /// fading StopMusic, so the fade ends without playing anything.
        /// </summary>
        static Song currentSong = null;
        static bool fadingOut = false;

        #region Setup Methods
        public static void Setup()
        {
            // Same base volume that Update restores after each fade.
            MediaPlayer.Volume = 0.25f;

            songs.Add(Scorched.ContentManager.Load<Song>("Music\\a_forgotten_farewell"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\a_different_existenz"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\age_of_loneliness"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\space_debris"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\sidewinder-orbital_dreams"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\sidewinder-ORbitalflowr"));
            songs.Add(Scorched.ContentManager.Load<Song>("Music\\sidewinder-rainydecember"));

            scoreMusic = Scorched.ContentManager.Load<Song>("Music\\sidewinder-horizons_edge");
            introMusic = Scorched.ContentManager.Load<Song>("Music\\sidewinder-scorch_end");

            // Shuffles at once, so the play order differs from the load order.
            RandomizeSongs();
        }

        /// <summary>
        /// Randomizes the songs to play
        /// </summary>
        public static void RandomizeSongs()
        {
            // Fisher–Yates shuffle: each pass swaps the last unshuffled slot with a random slot
            // from 0 to that slot inclusive. With 7 songs it makes 6 swaps, at slots 6 down to 1.
            Random random = new Random();

            int remainingItems = songs.Count;
            while (remainingItems > 1)
            {
                remainingItems--;
                int index = random.Next(remainingItems + 1);
                Song item = songs[index];
                songs[index] = songs[remainingItems];
                songs[remainingItems] = item;
            }
        }

        #endregion

        #region Music Methods

        /// <summary>
        /// Starts playing a new song
        /// </summary>
        public static void StartMusic()
        {
            // Moves to the next song. Past the end, the list is reshuffled and play restarts at 0.
            // Example: with 7 songs, index 7 triggers a reshuffle and becomes 0.
            currentSongIndex++;
            if (currentSongIndex >= songs.Count)
            {
                RandomizeSongs();
                currentSongIndex = 0;
            }

            // If music is playing, it is faded out and Update plays the chosen song after the fade
            // instead of cutting over.
            if (MediaPlayer.State == MediaState.Playing)
            {
                fadingOut = true;
                lastSong = currentSong;
                currentSong = songs[currentSongIndex];
            }
            else
            {
                PlayMusic(songs[currentSongIndex]);
            }
        }

        /// <summary>
        /// Stops playing the current song
        /// </summary>
        /// <param name="fadeOut">if true, the song will be faded out</param>
        public static void StopMusic(bool fadeOut)
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                // Clearing currentSong means Update plays nothing when the fade ends. Without a
                // fade, playback stops at once.
                if (fadeOut)
                {
                    currentSong = null;
                    fadingOut = true;
                }
                else
                    MediaPlayer.Stop();
            }
        }

        public static void PlayIntroMusic()
        {
            // With no song chosen yet, the next StartMusic call begins at the first playlist
            // entry.
            if (currentSong == null)
                currentSongIndex = -1;

            PlayMusic(introMusic);
        }

        public static void PlayScoreMusic()
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                fadingOut = true;
                lastSong = currentSong;
                currentSong = scoreMusic;
            }
            else
            {
                PlayMusic(scoreMusic);
            }
        }

        private static void PlayMusic(Song song)
        {
            try
            {
                // Does nothing while music is disabled. Any failure turns music off, so Update no
                // longer tries to start songs.
                if (Configuration.MusicOn)
                {
                    currentSong = song;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(currentSong);

                    ShowInfo();
                }
            }
            catch (Exception)
            {
                Configuration.MusicOn = false;
            }
        }

        private static void ShowInfo()
        {
            string name = "";
            // Display names are matched against content asset names (MonoGame names a song after
            // its file alone); any asset not listed here is shown as "Unknown song".
            switch ("Music\\" + currentSong.Name)
            {
                case "Music\\a_forgotten_farewell":
                    name = "DRAX - A Forgotten Farewell";
                    break;

                case "Music\\a_different_existenz":
                    name = "DRAX - A Different Existenz";
                    break;

                case "Music\\space_debris":
                    name = "Captain - Space Debris";
                    break;

                case "Music\\age_of_loneliness":
                    name = "Unknown artist - Age Of Loneliness";
                    break;

                case "Music\\sidewinder-orbital_dreams":
                    name = "Sidewinder - ORbitalDreams";
                    break;

                case "Music\\sidewinder-ORbitalflowr":
                    name = "Sidewinder - ORbitalFlower";
                    break;

                case "Music\\sidewinder-rainydecember":
                    name = "Sidewinder - RainyDecember";
                    break;

                case "Music\\sidewinder-horizons_edge":
                    name = "Sidewinder - Horizons'edge ";
                    break;

                case "Music\\sidewinder-scorch_end":
                    name = "Sidewinder - Scorch-end1";
                    break;

                default:
                    name = "Unknown song";
                    break;
            }

            // The same "Playing" line goes to both the lobby and the in-game message feed.
            Scorched.LobbyState.AddTransmission(string.Format("Playing: {0}", name), Configuration.SystemTransmissionColor);
            Hud.Hud.AddTransmission(string.Format("Playing: {0}", name), Configuration.SystemTransmissionColor);
        }

        #endregion

        #region Soundeffect Methods

        public static void PlaySound(SoundEffect soundEffect)
        {
            // Plays without position. The instance is still tracked so Update can dispose it.
            SoundEffectInstance instance = soundEffect.CreateInstance();

            SoundItem item = new SoundItem();
            item.Position = Vector3.Zero;
            item.Instance = instance;
            item.Is3D = false;

            sounds.Add(item);

            instance.Play();
        }

        public static void PlaySound(SoundEffect soundEffect, Vector3 position)
        {
            // A null effect is ignored.
            if (soundEffect == null)
                return;

            SoundEffectInstance instance = soundEffect.CreateInstance();

            // Creates a sound item
            SoundItem item = new SoundItem();
            item.Position = position;
            item.Instance = instance;
            item.Is3D = true;

            // Applies 3D sound 
            item.Apply3D();

            // 3D settings are applied before Play, so the sound starts at its position. Update
            // keeps reapplying them while it plays.
            sounds.Add(item);
            instance.Play();
        }

        #endregion


        public static void Update(GameTime gameTime)
        {
            if (fadingOut)
            {
                // The volume drops by the elapsed time divided by the crossfade setting, so a full
                // fade from 1 would take that setting. From the base 0.25 it takes a quarter of
                // it, for example 0.5 s with a 2-second setting.
                MediaPlayer.Volume -= (float)gameTime.ElapsedGameTime.Ticks / Configuration.CrossfadeMusicTime.
                    Ticks;
                if (MediaPlayer.Volume <= 0)
                {
                    MediaPlayer.Stop();
                    fadingOut = false;
                    // Restores the base volume before the queued song starts.
                    MediaPlayer.Volume = 0.25f;
                    if (currentSong != null)
                        MediaPlayer.Play(currentSong);
                }
            }

            // Auto-advance: whenever music is on and nothing is playing, including right after a
            // fade that queued nothing, the next playlist song starts.
            if (Configuration.MusicOn && MediaPlayer.State == MediaState.Stopped)
            {
                StartMusic();
            }

            // Stopped instances are disposed and then removed after the loop, because the list
            // can't change while it is being enumerated.
            List<SoundItem> itemsToRemove = new List<SoundItem>();
            foreach (SoundItem item in sounds)
            {
                if (item.Instance.State == SoundState.Stopped)
                {
                    item.Instance.Dispose();
                    itemsToRemove.Add(item);
                }
                else
                {
                    item.Apply3D();
                }
            }

            foreach(SoundItem item in itemsToRemove)
            {
                sounds.Remove(item);
            }
        }
    }
}
