/*
 * Wraps a single BASS stream for playback. Load frees the previous stream, opens the file, hooks
 * an end-of-stream sync and applies the stored volume before playing. While playing, a 500 ms
 * timer reports the position through PositionChanged; the end sync frees the stream, stops the
 * timer and raises MediaEnded. Static helpers read file tags into list items and format seconds as
 * clock text.
 */
using System;
using System.IO;
using System.Windows;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Tags;
namespace myPlayer.Player
{
  class AudioEngine
  {
    int _stream;
    BASSTimer _timer;

    double _volume;
    public double Volume
    {
      get { return _volume; }
      set 
      {
        // Kept even with no stream loaded, since Load reapplies it to each new stream.
        _volume = value;
        Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, (float)_volume);
      }
    }

    public double Length
    {
      get 
      {
        // Converted from bytes to seconds, one byte short of the reported count.
        long l = Bass.BASS_ChannelGetLength(_stream) - 1;
        return Bass.BASS_ChannelBytes2Seconds(_stream, l);
      }
    }

    public double Position
    {
      get 
      {
        long l = Bass.BASS_ChannelGetPosition(_stream) - 1;
        return Bass.BASS_ChannelBytes2Seconds(_stream, l);
      }
      // Takes seconds, the same unit the getter returns.
      set { Bass.BASS_ChannelSetPosition(_stream, value); }
    }

    public bool IsPlaying
    {
      get { return Bass.BASS_ChannelIsActive(_stream) == BASSActive.BASS_ACTIVE_PLAYING; }
    }

    public delegate void PositionChangedHandler(double position);
    public event PositionChangedHandler PositionChanged;
    /// <summary>
    /// Held in a field so the callback given to native BASS stays reachable while the sync can
    /// fire.
    /// </summary>
    SYNCPROC _syncEnd;
    public AudioEngine(IntPtr handle)
    {
      Un4seen.Bass.BassNet.Registration("user@example.com", "BASS_REGISTRATION_KEY");
      Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, handle);
      _syncEnd = new SYNCPROC(MusicEnded);


      _timer = new BASSTimer();
      _timer.Interval = 500;
      _timer.Tick += new EventHandler(TimerSeek_Tick);
    }

    private void TimerSeek_Tick(object sender, EventArgs e)
    {
      if (PositionChanged != null)
      {
        PositionChanged(this.Position);
      }
      
    }

    public void Load(string path)
    {
      Bass.BASS_StreamFree(_stream);
      _stream = Bass.BASS_StreamCreateFile(path, 0, 0, BASSFlag.BASS_DEFAULT);
      Bass.BASS_ChannelSetSync(_stream, BASSSync.BASS_SYNC_END, 0, _syncEnd, IntPtr.Zero);
      Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, (float)_volume);
      Play();
    }

    public event EventHandler MediaEnded;
    public event EventHandler MediaStarted;

    void MusicEnded(int handle, int channel, int data, IntPtr user)
    {
      Bass.BASS_StreamFree(_stream);
      // The timer stops here since the stream it reports on is gone.
      _timer.Stop();
      if (MediaEnded != null)
      {
        MediaEnded(null, EventArgs.Empty);
      }
    }

    public bool Play()
    {
      bool ok = Bass.BASS_ChannelPlay(_stream, false);
      if (ok)
      {
        if (MediaStarted != null)
        {
          MediaStarted(null, EventArgs.Empty);
        }
        // Sends the current position at once instead of waiting up to 500 ms for the first tick.
        TimerSeek_Tick(null, EventArgs.Empty);
        _timer.Start();
      }
      return ok;
    }

    public bool Pause()
    {
      bool ok = Bass.BASS_ChannelPause(_stream);
      if (ok)
      {
        _timer.Stop();
      }
      return ok;
    }

    public static string GetTime(double seconds)
    {
      TimeSpan t = TimeSpan.FromSeconds(seconds);
      return GetTime(t);
    }

    public static string GetTime(TimeSpan time)
    {
      // e.g. 3725 seconds give 01:02:05, while 125 seconds give 02:05.
      if (time.Hours > 0)
      {
        return time.ToString(@"hh\:mm\:ss");
      }
      return time.ToString(@"mm\:ss");
    }

    public TAG_INFO Tags
    {
      get
          {
        TAG_INFO tag = new TAG_INFO();
        if (BassTags.BASS_TAG_GetFromFile(_stream, tag))
        {
          return tag;
        }
        // Null when the tags of the loaded stream cannot be read.
        return null;
      }
    }
    public static TAG_INFO GetTags(string path)
    {
      return BassTags.BASS_TAG_GetFromFile(path);
    }

    /// <summary>
    /// A file that cannot be read, such as one moved since it was added, gives empty info.
    /// </summary>
    public PlayInfo GetInfo(string path)
    {
      var tag = GetTags(path);
      PlayInfo info = new PlayInfo();
      if (tag == null)
        return info;
      info.Title = tag.title;
      // An untitled file is named after its file name without extension.
      if (info.Title == string.Empty)
      {
        info.Title = Path.GetFileNameWithoutExtension(path);
      }
      info.Artist = tag.artist;
      info.Album = tag.album;
      info.Genre = tag.genre;
      info.Year = tag.year;

      if (tag.PictureCount > 0)
      {
        // Only the first embedded picture is used, as raw bytes.
        info.AlbumArt = tag.PictureGet(0).Data;
      }
      return info;
    }
    public static PlayItem GetItem(string path)
    {
      var tag = GetTags(path);
      // Null here is what makes MediaList.ScanMediaFile report failure.
      if (tag == null)
        return null;
      PlayItem item = new PlayItem();
      item.Path = path;
      item.Title = tag.title;
      if (item.Title == string.Empty)
      {
        item.Title = Path.GetFileNameWithoutExtension(path);
      }
      item.Artist = tag.artist;
      item.Album = tag.album;
      // With no album tag the folder name is used, so a file in a folder named Live gets album
      // Live.
      if (item.Album == string.Empty)
      {
        item.Album = new DirectoryInfo(Path.GetDirectoryName(path)).Name;
      }
      // Duration comes as seconds and is stored as clock text via GetTime.
      item.Duration = AudioEngine.GetTime(tag.duration);
      return item;
    }
  }
}
