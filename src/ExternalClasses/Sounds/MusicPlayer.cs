using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace ExternalClasses.Sounds
{
    /// <summary>
    /// Background music through the MediaPlayer: a level's song, the game's own songs,
    /// and a song that interrupts them for a while.
    /// </summary>
    public static class MusicPlayer
    {
        static Song[] library;
        static int libraryIndex;
        static bool libraryPlays;
        static Song interrupting;
        static Song interrupted;
        static TimeSpan interruptedAt;

        /// <summary>
        /// Starts the music again when it ends.
        /// </summary>
        public static bool Repeating { get; set; }

        /// <summary>
        /// True while a song interrupts the music.
        /// </summary>
        public static bool Interrupted { get; set; }

        static MusicPlayer()
        {
            MediaPlayer.ActiveSongChanged += MediaPlayer_ActiveSongChanged;
        }

        /// <summary>
        /// Plays the song at path.
        /// </summary>
        public static void Play(ContentManager content, string path, bool repeat)
        {
            Repeating = repeat;
            libraryPlays = false;
            Start(content.Load<Song>(path), null);
        }

        /// <summary>
        /// Plays the game's own songs one after another (there is no music library of the user's).
        /// </summary>
        public static void PlayLibrary()
        {
            if (library == null)
                library = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content", "Music"), "*.ogg").OrderBy(f => f)
                    .Select(f => Song.FromUri(Path.GetFileNameWithoutExtension(f), new Uri(f))).ToArray();
            libraryPlays = true;
            libraryIndex = 0;
            Start(library[0], null);
        }

        /// <summary>
        /// Plays song once, then the music that played goes on.
        /// </summary>
        public static void InterruptWithThisSong(Song song)
        {
            if (!Interrupted)
            {
                interrupted = MediaPlayer.State == MediaState.Playing ? MediaPlayer.Queue.ActiveSong : null;
                interruptedAt = MediaPlayer.PlayPosition;
            }
            MediaPlayer.Stop();
            MediaPlayer.IsRepeating = false;
            interrupting = song;
            Interrupted = true;
            MediaPlayer.Play(song);
        }

        static void Start(Song song, TimeSpan? position)
        {
            MediaPlayer.Stop();
            MediaPlayer.IsRepeating = Repeating && !libraryPlays;
            MediaPlayer.Play(song, position);
            Interrupted = false;
        }

        static void MediaPlayer_ActiveSongChanged(object sender, EventArgs e)
        {
            if (MediaPlayer.State != MediaState.Stopped)
                return;
            if (Interrupted && MediaPlayer.Queue.ActiveSong == interrupting)
            {
                if (interrupted != null)
                    Start(interrupted, interruptedAt);
                Interrupted = false;
            }
            else if (libraryPlays && MediaPlayer.Queue.ActiveSong == library[libraryIndex] && (Repeating || libraryIndex + 1 < library.Length))
            {
                libraryIndex = (libraryIndex + 1) % library.Length;
                Start(library[libraryIndex], null);
            }
        }

        /// <summary>
        /// Stops the music and frees the game's own songs.
        /// </summary>
        public static void Dispose()
        {
            MediaPlayer.Stop();
            if (library != null)
                foreach (Song song in library)
                    song.Dispose();
            library = null;
            libraryPlays = false;
        }
    }
}
