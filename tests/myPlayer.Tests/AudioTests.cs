/*
 * Tests the player's AudioEngine against short, silent WAV files written into a fresh temp folder:
 * play, pause, seek and end of track, tag reading with fallbacks for untagged and non-audio files,
 * and time formatting. xUnit builds a new instance for each test, so the constructor and Dispose
 * give each test its own folder.
 */
using System;
using System.IO;
using System.Threading;
using myPlayer.Player;
using Xunit;

namespace myPlayer.Tests
{
    public class AudioTests : IDisposable
    {
        readonly string _dir;

        public AudioTests()
        {
            // The last folder is named "Some Album" because GetItem falls back to the folder name
            // for the album, as the untagged check asserts; the Guid keeps runs apart.
            _dir = Path.Combine(Path.GetTempPath(), "myPlayerTests", Guid.NewGuid().ToString("N"), "Some Album");
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Deletes the Guid folder, the parent of _dir, so the album folder goes with it.
            Directory.Delete(Path.GetDirectoryName(_dir), true);
        }

        /// <summary>
        /// Writes a silent 16-bit mono PCM WAV file of the given length.
        /// </summary>
        internal static string WriteWav(string dir, string name, double seconds)
        {
            const int rate = 8000;
            // Two bytes per 16-bit sample: 0.5 s gives 4000 samples, 8000 data bytes; the int cast
            // drops any part sample.
            int dataBytes = (int)(seconds * rate) * 2;
            string path = Path.Combine(dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray());
                // The RIFF size counts all that follows this field: 4 bytes of "WAVE", the 24-byte
                // fmt chunk and the 8-byte data header make 36, plus the data.
                w.Write(36 + dataBytes);
                w.Write("WAVEfmt ".ToCharArray());
                // fmt chunk: 16-byte body, PCM format 1, one channel, sample rate, byte rate (2
                // bytes per sample), block align 2, 16 bits per sample.
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(dataBytes);
                // All-zero samples are silence in 16-bit PCM.
                w.Write(new byte[dataBytes]);
            }
            return path;
        }

        [Fact]
        public void EnginePlaysPausesSeeksAndEnds()
        {
            string path = WriteWav(_dir, "clip.wav", 0.5);
            AudioEngine engine = new AudioEngine(IntPtr.Zero);
            ManualResetEvent ended = new ManualResetEvent(false);
            engine.MediaEnded += delegate { ended.Set(); };

            engine.Load(path);
            Assert.True(engine.IsPlaying);
            Assert.Equal(0.5, engine.Length, 2);

            Assert.True(engine.Pause());
            Assert.False(engine.IsPlaying);
            // Seeking while paused must keep the new position without starting playback.
            engine.Position = 0.25;
            Assert.Equal(0.25, engine.Position, 2);

            Assert.True(engine.Play());
            // Resuming at 0.25 s ends about a quarter second later; the 5 s limit keeps the test
            // from hanging if MediaEnded never comes.
            Assert.True(ended.WaitOne(5000));
            Assert.False(engine.IsPlaying);

            // A playlist entry whose file has been moved since gives empty info.
            Assert.Null(engine.GetInfo(Path.Combine(_dir, "moved.wav")).Title);
        }

        [Fact]
        public void GetItemReadsTagsAndFallsBackToFileAndFolderNames()
        {
            string tagged = WriteWav(_dir, "tagged.wav", 1);
            // Tags are written with TagLib before GetItem reads them back.
            using (TagLib.File f = TagLib.File.Create(tagged))
            {
                f.Tag.Title = "Help";
                f.Tag.Performers = new string[] { "The Beatles" };
                f.Tag.Album = "Help!";
                f.Save();
            }
            PlayItem item = AudioEngine.GetItem(tagged);
            Assert.Equal("The Beatles - Help", item.ToString());
            Assert.Equal("Help!", item.Album);
            // A one-second track formats as minutes and seconds.
            Assert.Equal("00:01", item.Duration);

            PlayItem untagged = AudioEngine.GetItem(WriteWav(_dir, "Yesterday.wav", 1));
            Assert.Equal("Yesterday", untagged.Title);
            Assert.Equal("Some Album", untagged.Album);

            string text = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(text, "not audio");
            // A file that holds no audio gives no item at all.
            Assert.Null(AudioEngine.GetItem(text));
        }

        [Fact]
        public void GetTimeLeavesOutHoursForShortTracks()
        {
            // Called with a number of seconds and with a TimeSpan: 75 s is 1 min 15 s with no hour
            // part, while 3700 s is 1 h 1 min 40 s and shows the hours.
            Assert.Equal("01:15", AudioEngine.GetTime(75));
            Assert.Equal("01:01:40", AudioEngine.GetTime(TimeSpan.FromSeconds(3700)));
        }
    }
}
