// Stand-in for the BASS audio library's .NET wrapper (Bass.Net), with only the members myPlayer calls.
// It drives no sound device and makes no sound: a stream stands for an audio file that TagLibSharp
// can read, and a clock plays it, so that length, position, pause, seek and the end sync behave as
// the player expects. BassNet.Registration checks no key and unlocks nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Un4seen.Bass.AddOn.Tags;

namespace Un4seen.Bass
{
    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public enum BASSActive { BASS_ACTIVE_STOPPED, BASS_ACTIVE_PLAYING, BASS_ACTIVE_PAUSED }

    public enum BASSAttribute { BASS_ATTRIB_VOL }

    public enum BASSFlag { BASS_DEFAULT }

    public enum BASSInit { BASS_DEVICE_DEFAULT }

    public enum BASSSync { BASS_SYNC_END }

    public static class BassNet
    {
        public static void Registration(string email, string key)
        {
        }
    }

    public static class Bass
    {
        class Stream
        {
            public string File;
            public long Length;
            public double BytesPerSecond;
            /// <summary>
            /// Byte position where the clock last started; the clock adds the time played since.
            /// </summary>
            public long Start;
            public Stopwatch Clock = new Stopwatch();
            public bool Paused;
            public SYNCPROC EndSync;
            public int EndSyncHandle;
            public IntPtr EndUser;
            public Timer EndTimer;

            public long Position
            {
                get { return Math.Min(Length, Start + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond)); }
            }
        }

        static readonly object _lock = new object();
        static readonly Dictionary<int, Stream> _streams = new Dictionary<int, Stream>();
        static int _lastHandle;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            return true;
        }

        /// <summary>
        /// Gives 0 where TagLib cannot read the file or it holds no audio. The length in bytes is
        /// that of 16-bit samples at the file's rate and channels.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            TagLib.File f = BassTags.OpenAudio(file);
            if (f == null)
                return 0;

            Stream s = new Stream();
            s.File = file;
            s.BytesPerSecond = f.Properties.AudioSampleRate * f.Properties.AudioChannels * 2;
            // A format that tells no rate counts as CD audio.
            if (s.BytesPerSecond <= 0)
                s.BytesPerSecond = 44100 * 2 * 2;
            s.Length = (long)(f.Properties.Duration.TotalSeconds * s.BytesPerSecond);
            lock (_lock)
            {
                int handle = ++_lastHandle;
                s.EndTimer = new Timer(StreamEnded, handle, Timeout.Infinite, Timeout.Infinite);
                _streams[handle] = s;
                return handle;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s == null)
                    return false;
                s.EndTimer.Dispose();
                _streams.Remove(handle);
                return true;
            }
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s == null)
                    return 0;
                s.EndSync = proc;
                s.EndUser = user;
                s.EndSyncHandle = ++_lastHandle;
                return s.EndSyncHandle;
            }
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                // No sound is made, so the volume has nowhere to go.
                return s != null;
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s == null)
                    return false;
                if (restart)
                {
                    s.Start = 0;
                    s.Clock.Reset();
                }
                s.Paused = false;
                s.Clock.Start();
                ScheduleEnd(s);
                return true;
            }
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s == null || !s.Clock.IsRunning)
                    return false;
                Stop(s);
                s.Paused = true;
                return true;
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s != null && s.Clock.IsRunning)
                    return BASSActive.BASS_ACTIVE_PLAYING;
                if (s != null && s.Paused)
                    return BASSActive.BASS_ACTIVE_PAUSED;
                return BASSActive.BASS_ACTIVE_STOPPED;
            }
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                return s == null ? -1 : s.Length;
            }
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                return s == null ? -1 : s.Position;
            }
        }

        /// <summary>
        /// Fails for a position past the end.
        /// </summary>
        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                long pos = s == null ? -1 : (long)(seconds * s.BytesPerSecond);
                if (pos < 0 || pos > s.Length)
                    return false;
                s.Start = pos;
                if (s.Clock.IsRunning)
                    s.Clock.Restart();
                else
                    s.Clock.Reset();
                ScheduleEnd(s);
                return true;
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                return s == null ? -1 : pos / s.BytesPerSecond;
            }
        }

        internal static string GetFile(int handle)
        {
            lock (_lock)
            {
                Stream s = Get(handle);
                return s == null ? null : s.File;
            }
        }

        static Stream Get(int handle)
        {
            Stream s;
            _streams.TryGetValue(handle, out s);
            return s;
        }

        static void Stop(Stream s)
        {
            s.Start = s.Position;
            s.Clock.Reset();
            s.EndTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        static void ScheduleEnd(Stream s)
        {
            if (!s.Clock.IsRunning)
                return;
            double ms = (s.Length - s.Position) * 1000 / s.BytesPerSecond;
            s.EndTimer.Change((long)Math.Ceiling(ms), Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a timer thread, as BASS calls its syncs; the sync is called outside the lock
        /// because the player frees the stream inside it.
        /// </summary>
        static void StreamEnded(object state)
        {
            int handle = (int)state;
            SYNCPROC sync;
            int syncHandle;
            IntPtr user;
            lock (_lock)
            {
                Stream s = Get(handle);
                if (s == null || !s.Clock.IsRunning)
                    return;
                if (s.Position < s.Length)
                {
                    ScheduleEnd(s);
                    return;
                }
                Stop(s);
                sync = s.EndSync;
                syncHandle = s.EndSyncHandle;
                user = s.EndUser;
            }
            if (sync != null)
                sync(syncHandle, handle, 0, user);
        }
    }

    /// <summary>
    /// Raises Tick every Interval milliseconds on a timer thread between Start and Stop.
    /// </summary>
    public class BASSTimer
    {
        Timer _timer;

        public BASSTimer()
        {
            Interval = 50;
        }

        public int Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            if (_timer == null)
                _timer = new Timer(OnTick, null, Interval, Interval);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        void OnTick(object state)
        {
            EventHandler tick = Tick;
            if (tick != null)
                tick(this, EventArgs.Empty);
        }
    }
}
