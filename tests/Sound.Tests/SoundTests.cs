using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GAlarm;
using Xunit;

namespace Sound.Tests
{
    // The alarm's two ways of playing its playlist: mplay driving the player on port 10717 (here the
    // stand-in, MediaPlayer.exe) and SoundPlayer over Media Player (here the WMPLib stand-in).
    public class SoundTests : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique, so parallel or leftover runs never share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "soundtests-" + Guid.NewGuid().ToString("N"));

        public SoundTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // A silent WAV of the given length.
        string Wav(string name, double seconds)
        {
            string file = Path.Combine(dir, name + ".wav");
            // Mono 8-bit PCM at 8000 Hz uses one byte per sample. For 5 s, n is 40000 data bytes
            // and the RIFF size field is 36 + 40000 = 40036.
            int n = (int)(8000 * seconds);
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk is 16 bytes long, format 1 (PCM), one channel, 8000 samples per
                // second, and 8000 bytes per second.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000);
                // Block align is 1 and there are 8 bits per sample, followed by the data chunk
                // header with its length n.
                w.Write((short)1); w.Write((short)8); w.Write("data".ToCharArray()); w.Write(n);
                w.Write(new byte[n]);
            }
            return file;
        }

        static Process StartPlayer()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaPlayer.exe");
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
            // The player is polled up to 100 times, 100 ms apart (about ten seconds), until its
            // port accepts a connection. The probe connection is closed at once.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 10717))
                        return p;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // If the port never opens, the process is killed, so no player is left running for the
            // next test.
            p.Kill();
            throw new Exception("the player does not listen");
        }

        static void Stop(Process player)
        {
            if (!player.HasExited)
                player.Kill();
            // The test waits for the exit so that the port is free before the next test starts a
            // player.
            player.WaitForExit();
        }

        // The song the media panel shows, as the screen refreshes it.
        static string Shown(mplay m)
        {
            string pos = m.CurrentPositionString;
            return Variables.CurrentSong;
        }

        // WinForms timers (song checks, deferred plays) run while messages are handled.
        static void Pump(int ms, Func<bool> done = null)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The loop stops after ms milliseconds, or earlier once done returns true. DoEvents
            // lets the timers on this thread fire.
            while (sw.ElapsedMilliseconds < ms && (done == null || !done()))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void MplayPlaysTheFilesInOrderWithNextPreviousPauseAndVolume()
        {
            Process player = StartPlayer();
            try
            {
                mplay m = new mplay();
                foreach (string s in new[] { "one", "two", "three" })
                    m.AddSong(Wav(s, 5));
                // No song is shown before the first Next.
                Assert.Equal("", Shown(m));

                m.Next();
                Assert.Equal("one", Shown(m));
                // mplay shows durations as m:ss.
                Assert.Equal("0:05", m.SongDurationString);
                m.Next();
                m.Next();
                Assert.Equal("three", Shown(m));
                m.Previous();
                Assert.Equal("two", Shown(m));
                Thread.Sleep(1100);
                // After 1.1 s the position reads 0:01, so part seconds are dropped.
                Assert.Equal("0:01", m.CurrentPositionString);

                m.Pause();
                Assert.True(m.Paused);
                Assert.False(m.Playing);
                Thread.Sleep(1000);
                // The position stays at 0:01 through one second of pause, and the second Pause
                // resumes playing.
                Assert.Equal("0:01", m.CurrentPositionString);
                m.Pause();
                Assert.True(m.Playing);

                m.Volume = 35;
                // The wait gives the player time to take the new volume before it is read back.
                Thread.Sleep(300);
                Assert.Equal(35, m.Volume);

                m.Stop();
                Assert.True(m.Stopped);
                Assert.Equal("", Shown(m));
            }
            finally
            {
                Stop(player);
            }
        }

        [Fact]
        public void MplayShufflesAndPlaysOnAfterTheSongAndThePause()
        {
            Process player = StartPlayer();
            try
            {
                mplay m = new mplay();
                string[] names = { "a", "b", "c", "d", "e", "f" };
                foreach (string s in names)
                    m.AddSong(Wav(s, 5));
                m.Shuffle = true;
                Thread.Sleep(300);
                List<string> played = new List<string>();
                // Twelve Next calls over six songs make two passes. Each pass must play every song
                // once. The pair of passes matching plain order is the only allowed failure, with
                // a chance of (1/720)² if each order is random.
                for (int i = 0; i < 12; i++)
                {
                    m.Next();
                    played.Add(Shown(m));
                }
                Assert.Equal(names, played.Take(6).OrderBy(s => s));
                Assert.Equal(names, played.Skip(6).OrderBy(s => s));
                Assert.False(played.SequenceEqual(names.Concat(names)));

                m.Shuffle = false;
                m.PauseSleep = 1;
                m.AddSong(Wav("short", 0.3));
                m.AddSong(Wav("next", 5));
                Thread.Sleep(300);
                // Shuffle is off now, so Next walks the list in order until it reaches "short".
                while (Shown(m) != "short")
                    m.Next();
                Thread.Sleep(800);
                // With PauseSleep 1, the screen is still on "short" 0.8 s after it started,
                // although the song lasts 0.3 s. By 1.6 s it has moved on to "next".
                Assert.Equal("short", Shown(m));
                Thread.Sleep(800);
                Assert.Equal("next", Shown(m));
            }
            finally
            {
                Stop(player);
            }
        }

        [Fact]
        public void MplayNextThrowsWhenNoPlayerListensSoTheScreenFallsBack()
        {
            mplay m = new mplay();
            Stopwatch sw = Stopwatch.StartNew();
            Assert.ThrowsAny<Exception>(() => m.Next());
            // With no player listening, Next waits at least 2.4 s before it throws.
            Assert.True(sw.ElapsedMilliseconds >= 2400);
        }

        [Fact]
        public void MplayConnectsAgainAfterThePlayerRestarts()
        {
            mplay m = new mplay();
            // The same mplay object is used with a second player process, so it must connect again
            // on its own.
            foreach (string song in new[] { "one", "two" })   // the player is stopped and started again
            {
                Process player = StartPlayer();
                try
                {
                    m.AddSong(Wav(song, 5));
                    m.Next();
                    Assert.Equal(song, Shown(m));
                }
                finally
                {
                    Stop(player);
                }
            }
        }

        [Fact]
        public void MplayDoesNotTakeALateReplyForTheNextOne()
        {
            // A slow player: it answers each line with how many it has been sent, the first after 3 s.
            TcpListener slow = new TcpListener(IPAddress.Loopback, 10717);
            // This listener takes the player's port, so no MediaPlayer may run during this test.
            slow.Start();
            int asked = 0;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket c = slow.AcceptSocket();
                        new Thread(() =>
                        {
                            try
                            {
                                StreamReader r = new StreamReader(new NetworkStream(c));
                                while (r.ReadLine() != null)
                                {
                                    int n = Interlocked.Increment(ref asked);
                                    // Only the first line is delayed. mplay's second request is
                                    // then answered with "1" and then "2" one after the other, so
                                    // mplay must skip the late "1".
                                    if (n == 1)
                                        Thread.Sleep(3000);
                                    c.Send(Encoding.UTF8.GetBytes(n + "\n"));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                mplay m = new mplay();
                Assert.Equal(0, m.Volume);      // no answer within 2.5 s
                // The second read gets 2, the answer to its own request, and not the stale 1 left
                // over from the first.
                Assert.Equal(2, m.Volume);
            }
            finally
            {
                // Stopping the listener makes AcceptSocket throw a SocketException, which ends the
                // accept thread.
                slow.Stop();
            }
        }

        [Fact]
        public void SoundPlayerPlaysInOrderAndShuffledWithPreviousPauseAndVolume()
        {
            SoundPlayer sp = new SoundPlayer();
            // With wmp available, the player reports that it uses it.
            Assert.True(sp.IsWMP);
            string[] names = { "a", "b", "c", "d", "e" };
            foreach (string s in names)
                sp.AddSong(Wav(s, 5));

            sp.NextSong();
            Assert.Equal("a", Variables.CurrentSong);
            sp.NextSong();
            sp.NextSong();
            Assert.Equal("c", Variables.CurrentSong);
            sp.PrevSong();
            Assert.Equal("b", Variables.CurrentSong);
            sp.NextSong();
            Assert.Equal("c", Variables.CurrentSong);

            // Playback starts through timers, so messages are pumped for up to 1.5 s, or until
            // playing begins.
            Pump(1500, sp.Playing);
            Assert.True(sp.Playing());
            // SoundPlayer shows durations as mm:ss, unlike mplay's m:ss.
            Assert.Equal("00:05", sp.GetSongDuration());
            sp.NewVolume(47);
            // A volume of 47 reads back as 45.
            Assert.Equal(45, sp.ReadVolume());
            Thread.Sleep(1100);
            sp.PlayPause();
            Assert.False(sp.Playing());
            Assert.Equal("00:01", sp.GetCurrentPosition());
            sp.PlayPause();
            Assert.True(sp.Playing());

            SoundPlayer shuffled = new SoundPlayer();
            shuffled.RandomPlay = true;
            foreach (string s in names)
                shuffled.AddSong(Wav(s, 5));
            List<string> played = new List<string>();
            for (int i = 0; i < 10; i++)
            {
                shuffled.NextSong();
                played.Add(Variables.CurrentSong);
            }
            // Ten NextSong calls over five songs make two passes, and each pass must contain every
            // song once.
            Assert.Equal(names, played.Take(5).OrderBy(s => s));
            Assert.Equal(names, played.Skip(5).OrderBy(s => s));
            sp.Dispose();
            shuffled.Dispose();
        }

        [Fact]
        public void SoundPlayerPlaysTheNextSongWhenOneEnds()
        {
            SoundPlayer sp = new SoundPlayer();
            sp.AddSong(Wav("first", 0.5));
            sp.AddSong(Wav("second", 5));
            // The end of a song is only noticed by a timer, so the test pumps for up to ten
            // seconds until the current song changes.
            sp.SleepTick = 1;
            sp.NextSong();
            Assert.Equal("first", Variables.CurrentSong);
            Pump(10000, () => Variables.CurrentSong != "first");
            Assert.Equal("second", Variables.CurrentSong);
            sp.Dispose();
        }

        [Fact]
        public void SoundPlayerPrevSongStopsAtTheFirstSongWhenItsFileIsGone()
        {
            // As on a phone without Media Player: the phone's own sound calls play.
            SoundPlayer sp = new SoundPlayer();
            // The WMP player is disposed and cleared, and snd gets an SNDPlayer, so every call
            // goes through the other path.
            FieldInfo wmp = typeof(SoundPlayer).GetField("wmp", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IDisposable)wmp.GetValue(sp)).Dispose();
            wmp.SetValue(sp, null);
            typeof(SoundPlayer).GetField("snd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sp, new SNDPlayer());
            sp.IsWMP = false;
            string first = Wav("first", 5);
            sp.AddSong(first);
            sp.AddSong(Wav("second", 5));
            sp.NextSong();
            Assert.Equal("first", Variables.CurrentSong);
            File.Delete(first);
            // The file of the first song is gone. PrevSong must not leave the first song, so the
            // next NextSong lands on "second".
            sp.PrevSong();
            sp.NextSong();
            Assert.Equal("second", Variables.CurrentSong);
            sp.Dispose();
        }
    }
}
