using System;
using WMPLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Media;
using System.IO;
using System.Diagnostics;

namespace GAlarm
{
    /// <summary>
    /// Wraps at most one Media Player COM object at a time. The end of a song is found by polling
    /// with CheckSong, and NextSong is raised SleepTick later through tmrPause.
    /// </summary>
    class WMPlayer : IDisposable
    {
        // Media Player COM object
        private WindowsMediaPlayer _player = null;

        // Hacking! If the player begins playing something, we set this to True.
        // As long as it's true, we won't check the status of the MediaPlayer
        // object, since it still might be Stopped before the song begins to play
        public bool IsPlaying = false;

        // True if we tell IWMPplayer to stop playing a song.
        // We don't want to fire the Stopped event if we tell the player to stop
        private bool IgnoreStatus = false;

        // The last selected volume
        private int Volume = 0;


        // Return TRUE when the Media Player isn't doing anything
        public bool Stopped()
        {
            // Stopped and Playing are not opposites: a paused or transitioning player counts as
            // neither. A null player counts as stopped.
            if (_player == null || _player.playState == WMPPlayState.wmppsStopped || _player.playState == WMPPlayState.wmppsMediaEnded || _player.playState == WMPPlayState.wmppsUndefined || _player.playState == WMPPlayState.wmppsLast)
                return true;

            return false;
        }

        // True if the current song is paused
        public bool Paused()
        {
            if (_player != null && _player.playState == WMPPlayState.wmppsPaused)
                return true;
            return false;
        }


        // True if the player is currently playing a song
        public bool Playing()
        {
            if (_player != null && (_player.playState == WMPPlayState.wmppsPlaying || _player.playState == WMPPlayState.wmppsBuffering))
                return true;
            return false;
        }


        // number of seconds between when a song completes and the event fires
        public int SleepTick
        {
            // Seconds both ways; the timer keeps milliseconds.
            get { return tmrPause.Interval / 1000; }
            set
            {
                // Zero or negative seconds clamp to a 1000 ms interval.
                tmrPause.Interval = value * 1000;
                if (tmrPause.Interval < 1000)
                    tmrPause.Interval = 1000;
            }
        }

        private Timer tmrPause = new Timer();        // Timer for SleepTock (time between last song and NextSong event)
        private Timer CheckSong = new Timer();       // Timer: Makes sure no songs are stuck at "Stopped" status
        private Timer tmrDoPause = new Timer();      // Timer: When the user simulates a pause by setting Volume to 0, this triggers a real pause

        /// <summary>
        /// Play arms this one second after releasing an existing player, then plays
        /// FileAfterRelease.
        /// </summary>
        private Timer tmrPlayAfterRelease = new Timer();
        private String FileAfterRelease = "";

        /// <summary>
        /// Volume read from a fresh player before the saved volume is applied, and restored in
        /// ReleaseCOM. -1 means it was never read, and restoring is skipped.
        /// </summary>
        public int InitVol = -1;

        // Constructor
        public WMPlayer()
        {
            // Setup timers
            tmrPause.Interval = 1000;
            tmrPause.Tick += new EventHandler(tmrPause_Tick);

            CheckSong.Tick += new EventHandler(CheckSong_Tick);
            CheckSong.Interval = 500;

            tmrDoPause.Tick += new EventHandler(tmrDoPause_Tick);
            tmrDoPause.Interval = 500;


            tmrPlayAfterRelease.Tick += new EventHandler(tmrPlayAfterRelease_Tick);
            tmrPlayAfterRelease.Interval = 1000;

        }


        void tmrPlayAfterRelease_Tick(object sender, EventArgs e)
        {
            // One-shot; disabled first so Play runs once per arming.
            tmrPlayAfterRelease.Enabled = false;

            // Play released the old player before arming this timer, so this call normally creates
            // a new one.
            Play(FileAfterRelease);
        }


        // COM object fires (won't stop a song, so we need to call StopPlayback)
        void tmrDoPause_Tick(object sender, EventArgs e)
        {
            // One-shot, armed by Pause 500 ms earlier.
            tmrDoPause.Enabled = false;
            try
            {
                if (_player != null && !Paused() && !Stopped())
                {
                    try
                    {
                        _player.controls.pause();
                    }
                    catch
                    {
                    }
                    if (!Paused() && !Stopped())
                        StopPlayback();
                }
            }
            catch
            {
            }
            
            // Second attempt if the first left the player neither paused nor stopped. If the first
            // pass called StopPlayback, _player is now null and this pass does nothing.
            try
            {
                if (_player != null && !Paused() && !Stopped())
                {
                    try
                    {
                        _player.controls.pause();
                    }
                    catch
                    {
                    }
                    if (!Paused() && !Stopped())
                        StopPlayback();
                }
            }
            catch
            {
            }
        }


        // COM object fires (won't stop a song, so we need to call StopPlayback)
        void tmrDoStop_Tick(object sender, EventArgs e)
        {
            tmrDoPause.Enabled = false;
            IsPlaying = false;

            try
            {
                _player.controls.stop();
            }
            catch
            {
            }
            try
            {
                _player.close();
            }
            catch
            {
            }

            if (Playing())
            {
                try
                {
                    _player.controls.stop();
                }
                catch
                {
                }
                try
                {
                    _player.close();
                }
                catch
                {
                }
            }
        }



        // Make sure song is still playing
        void CheckSong_Tick(object sender, EventArgs e)
        {
            // Song @ 500mS, then 5 seconds
            CheckSong.Interval = 500;

            if (IgnoreStatus) return;           // Ignore when we call StopPlayback

            // IsPlaying plus a stopped state means the song ended or never started. The player is
            // released and tmrPause raises NextSong.
            if (IsPlaying && Stopped())
            {
                CheckSong.Enabled = false;
                IsPlaying = false;

                // Turning Enabled off and on restarts the full SleepTick countdown.
                tmrPause.Enabled = false;

                if (_player != null)
                {
                    ReleaseCOM();
                }

                tmrPause.Enabled = true;                    // call NextSong
                DoSleep = true;
            }
        }


        // Play a file (file://... or http://...)
        public bool Play(String File)
        {
            // Stop every timer so a pending check or deferred play can't fire while a new file is
            // set up.
            CheckSong.Enabled = false;              // disable song-checker
            tmrDoPause.Enabled = false;
            tmrPlayAfterRelease.Enabled = false;

            // When a player already exists, it is released and the file is retried one second
            // later. True is returned before the file is known to open.
            if (_player != null)
            {
                ReleaseCOM();
                FileAfterRelease = File;
                tmrPlayAfterRelease.Enabled = true;
                 return true;
            }

            try
            {
                // If creation fails, _player stays null, the URL assignment throws, and Play
                // returns false.
                _player = new WindowsMediaPlayerClass();
                _player.settings.autoStart = false;         // don't start playing automatically
                InitVol = _player.settings.volume;
                // Reapplies the last volume passed to NewVolume.
                NewVolume(Volume);
                _player.settings.setMode("loop", false);    // don't repeat
                // Read after loop was set to false, so ReleaseCOM restores false.
                InitRepeat = _player.settings.getMode("loop");
            }
            catch
            {
            }

            try
            {
                _player.URL = File;                         // assign a file to open
            }
            catch
            {
                return false;  // file couldn't be opened
            }


            IsPlaying = true;                               // Tell CheckSong() to wait before checking status

            // Try to play the file
            try
            {
                _player.controls.play();                    // Play media

                // CheckSong_Tick drops the interval back to 500 ms after this first check.
                CheckSong.Interval = 5 * 1000;              // wait 5 seconds before checking for status
                CheckSong.Enabled = true;                   // enable song-checker
            }
            catch (Exception ex)
            {
                Debug.W("WMP", "Play failed");
                Debug.W("WMP", ex);

                IgnoreStatus = false;
                IsPlaying = false;
                return false;
            }

            // Clears a stop flag left by an earlier StopPlayback, so the end of this song is
            // detected again.
            IgnoreStatus = false;
            return true;
        }


        // Get the total duration of the song
        public String GetSongDuration()
        {
            if (_player == null) return "";

            try
            {
                return _player.controls.currentItem.durationString;
            }
            catch
            {
                return "";
            }
        }


        // Return the current position in the song
        // This is for AquaClock
        public String GetCurrentPosition()
        {
            if (_player == null) return "";

            try
            {
                return _player.controls.currentPositionString;
            }
            catch
            {
                return "";
            }
        }




        // UnPause the player
        public void UnPause() 
        {
            // Playing includes buffering, so a buffering player is not resumed.
            if (_player == null || Playing()) return;

            // Resume the player
            try
            {
                _player.controls.play();                    // Play media
            }
            catch
            {
            }

         }


        // Pause the player
        public void Pause()
        {
            if (_player == null || !Playing()) return;

            try
            {
                _player.controls.pause();                    // Pause media
            }
            catch
            {
            }
            // If pause didn't take, the player is stopped and released, and UnPause has nothing
            // left to resume.
            if (!Paused() && !Stopped())
                StopPlayback();
            
            tmrDoPause.Enabled = true;                   // Sometimes the COM object gets stuck in a "playing" state. This Timer stops it.
        }


        // Get the player's current volume
        public int ReadVolume()
        {
            if (_player == null) return 0;

            try
            {
                return _player.settings.volume;
            }
            catch
            {
                return 0;
            }
        }


        // Set the player's volume
        public void NewVolume(int i)
        {
            // Stored unrounded; rounding applies only to the value sent to the player.
            Volume = i;                                     // Save the user's target volume for when a new file is opened

            if (_player == null) return;
            
            try
            {
                // Rounds toward zero: 47 becomes 45, 4 becomes 0, and -3 becomes 0.
                i -= (i % 5);                               // Set to the nearest increment of 5
                if (_player.settings.volume != i)
                {
                    _player.settings.volume = i;
                }
            }
            catch
            {
            }
        }



        // Stop the player
        public void StopPlayback()
        {
            // Keeps CheckSong and tmrPause from raising NextSong until the next Play clears it.
            IgnoreStatus = true;
            CheckSong.Enabled = false;
            tmrPause.Enabled = false;
            Debug.W("WMP", "stop");
            IsPlaying = false;

            try
            {
                // With no player this throws NullReferenceException, which the empty catch
                // swallows.
                _player.controls.stop();
            }
            catch
            {
            }
            try
            {
                _player.close();    
            }
            catch
            {
            }

            // A second stop and close when the player still reports playing or buffering.
            if (Playing())
            {
                try
                {
                    _player.controls.stop();
                }
                catch
                {
                }
                try
                {
                    _player.close();    
                }
                catch
                {
                }
            }




            // Always releases, so the next Play creates a new player.
            ReleaseCOM();
        }


        // Stop and Dispose of everything
        public void Dispose()
        {
            CheckSong.Enabled = false;
            // Removing a new delegate works because delegates compare equal by target and method.
            CheckSong.Tick -= new EventHandler(CheckSong_Tick);

            tmrPause.Enabled = false;
            tmrPause.Tick -= new EventHandler(tmrPause_Tick);

            tmrDoPause.Enabled = false;
            tmrDoPause.Tick -= new EventHandler(tmrDoPause_Tick);

            tmrPlayAfterRelease.Enabled = false;
            tmrPlayAfterRelease.Tick -= new EventHandler(tmrPlayAfterRelease_Tick);

            StopPlayback();
            // StopPlayback already released the player, so this call only repeats the folder
            // cleanup.
            ReleaseCOM();
        }






        // Release the player COM object and clean up its temporary folders
        public void ReleaseCOM()
        {
            if (_player != null)
            {
                try
                {
                    // Volume and loop mode are restored before the COM object is released.
                    if (InitVol > -1)
                        _player.settings.volume = InitVol;
                }
                catch
                {
                }

                try
                {
                    _player.settings.setMode("loop", InitRepeat);
                }
                catch
                {
                }

                try
                {
                    Marshal.FinalReleaseComObject(_player);   // Release the DirectShow player COM Object
                }
                catch
                {
                }
                _player = null;
                GC.Collect();
            }

            try
            {
                // Runs even when there was no player. A folder that fails to delete is skipped,
                // and the rest are still tried.
                foreach (string s in Directory.GetDirectories("\\Application Data\\Volatile", "XMEInst*"))
                {
                    try
                    {
                        Directory.Delete(s, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }



        public delegate void NextSongHandler();     // Function prototype for when a song is finished
        public event NextSongHandler NextSong;      // Function pointer for when a song is finished


        public bool DoSleep = false;
        public bool InitRepeat = false;

        void tmrPause_Tick(object sender, EventArgs e)
        {
            // One-shot; each song end arms it once.
            tmrPause.Enabled = false;

            // A StopPlayback between the song end and this tick suppresses NextSong.
            if (IgnoreStatus) return;
            DoSleep = false;


            if (NextSong != null)
                NextSong();
        }
        
    }

}
