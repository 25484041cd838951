using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GAlarm
{
    /// <summary>
    /// Plays a file through the phone's own sound calls when Media Player can't be made. These
    /// have no volume, position or pause: Pause stops the sound and UnPause starts the file again.
    /// As in WMPlayer, NextSong is raised SleepTick after a file ends.
    /// </summary>
    public class SNDPlayer : IDisposable
    {
        [DllImport("aygshell.dll", CharSet = CharSet.Unicode)]
        private static extern int SndOpen(string File, out IntPtr Sound);
        [DllImport("aygshell.dll", CharSet = CharSet.Unicode)]
        private static extern int SndPlaySync(string File, int Flags);
        [DllImport("aygshell.dll")]
        private static extern int SndStop(int Scope, IntPtr Sound);
        [DllImport("aygshell.dll")]
        private static extern int SndClose(IntPtr Sound);
        private const int SND_SCOPE_PROCESS = 1;

        public delegate void NextSongHandler();
        public event NextSongHandler NextSong;

        public bool DoSleep = false;

        // True from Play until the file ends or is stopped, also while paused
        public bool IsPlaying = false;

        private IntPtr Sound = IntPtr.Zero;
        private string File = "";

        // Counts the starts, so that a sound that was stopped does not count as ended
        private int Started = 0;
        private bool Running = false;

        private System.Windows.Forms.Timer tmrPause = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer CheckSong = new System.Windows.Forms.Timer();

        public SNDPlayer()
        {
            tmrPause.Interval = 1000;
            tmrPause.Tick += new EventHandler(tmrPause_Tick);
            CheckSong.Interval = 500;
            CheckSong.Tick += new EventHandler(CheckSong_Tick);
        }

        // Seconds both ways, at least 1, as in WMPlayer; the timer keeps milliseconds
        public int SleepTick
        {
            get { return tmrPause.Interval / 1000; }
            set { tmrPause.Interval = Math.Max(value * 1000, 1000); }
        }

        public bool Playing()
        {
            return Running;
        }

        public bool Play(string File)
        {
            StopPlayback();
            if (SndOpen(File, out Sound) != 0)
                return false;

            this.File = File;
            IsPlaying = true;
            Start();
            return true;
        }

        private void Start()
        {
            int n = ++Started;
            Running = true;
            new Thread(delegate()
            {
                SndPlaySync(File, 0);
                if (n == Started)
                    Running = false;
            }) { IsBackground = true }.Start();
            CheckSong.Enabled = true;
        }

        private void Stop()
        {
            CheckSong.Enabled = false;
            Started++;
            Running = false;
            SndStop(SND_SCOPE_PROCESS, IntPtr.Zero);
        }

        public void Pause()
        {
            if (Running)
                Stop();
        }

        public void UnPause()
        {
            if (IsPlaying && !Running)
                Start();
        }

        public void StopPlayback()
        {
            tmrPause.Enabled = false;
            DoSleep = false;
            IsPlaying = false;
            Stop();
            if (Sound != IntPtr.Zero)
                SndClose(Sound);
            Sound = IntPtr.Zero;
        }

        void CheckSong_Tick(object sender, EventArgs e)
        {
            if (IsPlaying && !Running)
            {
                CheckSong.Enabled = false;
                IsPlaying = false;
                tmrPause.Enabled = true;
                DoSleep = true;
            }
        }

        void tmrPause_Tick(object sender, EventArgs e)
        {
            tmrPause.Enabled = false;
            DoSleep = false;
            if (NextSong != null)
                NextSong();
        }

        public void Dispose()
        {
            StopPlayback();
            tmrPause.Dispose();
            CheckSong.Dispose();
        }
    }
}
