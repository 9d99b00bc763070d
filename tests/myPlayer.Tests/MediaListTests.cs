/*
 * Tests MediaList's static playlist: a save-and-load round trip through an XML file, how Load
 * treats a missing and a damaged file, and that ScanMediaFile accepts a WAV and rejects a
 * non-audio file. Each test gets its own temp folder, which Dispose removes.
 */
using System;
using System.IO;
using myPlayer.Player;
using Xunit;

namespace myPlayer.Tests
{
    public class MediaListTests : IDisposable
    {
        readonly string _dir;

        public MediaListTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "myPlayerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SaveAndLoadKeepThePlaylist()
        {
            string file = Path.Combine(_dir, "playlist.xml");
            // Items is static and shared by all tests, so it is cleared before use.
            MediaList.Items.Clear();
            MediaList.Items.Add(new PlayItem { Path = "a.mp3", Title = "Help", Artist = "The Beatles", Album = "Help!", Duration = "02:18" });
            MediaList.Save(file);
            MediaList.Items.Clear();

            MediaList.Load(file);
            Assert.Single(MediaList.Items);
            Assert.Equal("The Beatles - Help", MediaList.Items[0].ToString());
            Assert.Equal("02:18", MediaList.Items[0].Duration);

            // A missing file leaves the list as it was, still holding the one loaded item.
            MediaList.Load(Path.Combine(_dir, "missing.xml"));
            Assert.Single(MediaList.Items);

            File.WriteAllText(file, "damaged");
            // A file that does not parse empties the list.
            MediaList.Load(file);
            Assert.Empty(MediaList.Items);
        }

        [Fact]
        public void ScanMediaFileTakesOnlyAudio()
        {
            PlayItem item;
            Assert.True(MediaList.ScanMediaFile(AudioTests.WriteWav(_dir, "clip.wav", 1), out item));
            Assert.Equal("clip", item.Title);

            string cover = Path.Combine(_dir, "cover.jpg");
            // Text under a picture name holds no audio, so the scan fails and sets item to null.
            File.WriteAllText(cover, "not a picture");
            Assert.False(MediaList.ScanMediaFile(cover, out item));
            Assert.Null(item);
        }
    }
}
