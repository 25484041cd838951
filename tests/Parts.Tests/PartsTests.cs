/*
 * Tests the sensor, weather, quiz, speaking clock, radio, SIM and display parts against plain text
 * files in a device state folder, which they read or write one value per file. State resolves each
 * file name, Set writes a value and Get reads one back, so each test can drive an input or check
 * an output without the device. The weather test instead fills registry keys the way the weather
 * program leaves them and removes them in finally. Tests delete the state files they created so
 * the next one starts without them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GAlarm;
using GWeather;
using Microsoft.Win32;
using Sensors;
using Xunit;

namespace Parts.Tests
{
    // The parts of the alarm screen against the device stand-in, whose state files a person writes
    // as well.
    public class PartsTests
    {
        static string State(string name)
        {
            // DEVICE_STATE_DIR wins; only when it is unset or empty does the folder default to
            // .device in HOME.
            string dir = Environment.GetEnvironmentVariable("DEVICE_STATE_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".device");
            // Created on every call so Set works on a fresh machine; an existing folder is left
            // alone.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        static void Set(string name, string value)
        {
            // Written with a trailing newline, as a person editing the file would leave it.
            File.WriteAllText(State(name), value + "\n");
        }

        static string Get(string name)
        {
            // Trimmed so that trailing newlines or spaces in the file do not affect comparisons.
            return File.ReadAllText(State(name)).Trim();
        }

        [Fact]
        public void GSensorTellsFaceDownFromFaceUpAndFeelsAShake()
        {
            IGSensor sensor = GSensorFactory.CreateGSensor();

            // Z is negated on reading: 9.8 in the file is -9.8 in the vector, and that counts as
            // face up.
            Set("accel", "0 0 9.8");
            Assert.Equal(-9.8, sensor.GetGVector().Z, 3);
            Assert.Equal(ScreenOrientation.FaceUp, sensor.Orientation);

            // Only Z changes sign: X 0.5 is read unchanged while Z -9.8 becomes 9.8, which is face
            // down.
            Set("accel", "0.5 -0.3 -9.8");
            GVector down = sensor.GetGVector();
            Assert.Equal(9.8, down.Z, 3);
            Assert.Equal(0.5, down.X, 3);
            Assert.Equal(ScreenOrientation.FaceDown, sensor.Orientation);

            // Gravity along Y with no Z part reads as portrait.
            Set("accel", "0 9.8 0");
            Assert.Equal(ScreenOrientation.Portrait, sensor.Orientation);

            // Length is sqrt(36 + 196 + 96.04), about 18.1, well past one gravity, as a shake
            // would give.
            Set("accel", "6 14 9.8");
            Assert.True(sensor.GetGVector().Length > 12);
            File.Delete(State("accel"));
        }

        [Fact]
        public void LightSensorsSeeALightSwitchedOn()
        {
            // Both sensors read the same light file, so each value below is checked against both.
            ILightSensor samsung = LightSensorFactory.CreateLightSensor();
            ILightSensor htc = HTCLightSensor.Create();

            Set("light", "2");
            Assert.Equal(2, samsung.GetLumens());
            Assert.Equal(Brightness.Dark, samsung.Brightness);
            Assert.Equal(2, htc.GetLumens());

            Set("light", "180");
            Assert.Equal(180, samsung.GetLumens());
            Assert.Equal(Brightness.Normal, htc.Brightness);

            Set("light", "5000");
            Assert.Equal(Brightness.Bright, samsung.Brightness);
            // 5000 is Bright for one sensor while the other caps its reading at 255.
            Assert.Equal(255, htc.GetLumens());
            htc.Dispose();
            File.Delete(State("light"));
        }

        [Fact]
        public void WeatherReadsTheForecastTheWeatherProgramLeft()
        {
            const string city = @"Software\syvarel\G-Weather\cities\PartsTest1";
            DateTime today = DateTime.Today, tomorrow = today.AddDays(1);
            // Builds the per-hour subkey name from unpadded date parts, such as 2010-3-7-6-0-0 for
            // 06:00 on the 7th of March; hour 0 holds the values for the whole day.
            Func<DateTime, int, string> key = (d, h) => city + "\\" + d.Year + "-" + d.Month + "-" + d.Day + "-" + h + "-0-0";
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(city))
            {
                k.SetValue("OrderID", 2, RegistryValueKind.DWord);
                k.SetValue("name", "Bern");
                k.SetValue("MinutesFromGMT", "60");
                k.SetValue("LastUpdate", "2010-3-7-5-30-0");
                k.SetValue("Pollen", "06660");
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(city + @"\Current"))
            {
                k.SetValue("w", 61, RegistryValueKind.DWord);
                k.SetValue("wd", 180, RegistryValueKind.DWord);
                foreach (string v in new[] { "ws", "p", "pc", "tp", "tn", "tx" }) k.SetValue(v, "1.5");
                k.SetValue("t2", "7.25");
            }
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key(today, 0)))
            {
                // A comma decimal separator, which the reader must accept as -3.5.
                k.SetValue("tn", "-3,5");
                k.SetValue("tx", "11.5");
            }
            // Hours 6, 12 and 18 fall on today and 23 on tomorrow, filling morning, midday and
            // evening of day 0 and the night of day 1.
            int[] hours = { 6, 12, 18, 23 }, codes = { 4, 0, 61, 75 };
            for (int i = 0; i < 4; i++)
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key(i == 3 ? tomorrow : today, hours[i])))
                {
                    k.SetValue("w", codes[i], RegistryValueKind.DWord);
                    // tn is i - 2 and tx is i + 10, so the morning gets -2 and midday gets 11, as
                    // asserted below.
                    k.SetValue("tn", (i - 2).ToString());
                    k.SetValue("tx", (i + 10).ToString());
                }
            try
            {
                AWeather weather = new AWeather();
                Assert.True(weather.Read("PartsTest1"));

                Assert.Equal("Bern", weather.name);
                Assert.Equal(60, weather.MinutesFromGMT);
                Assert.Equal("2010-3-7-5-30-0", weather.LastUpdate.ToString());
                Assert.Equal("06660", weather.Pollen.WMOID);
                Assert.Equal(7.25, weather.CurrentWeather.t2);
                // Current weather code 61 is described as light rain.
                Assert.Equal("Light rain", weather.CurrentWeather.ToString());
                Assert.Equal(-3.5, weather.DayWeather[0].tn);
                Assert.Equal(4, weather.DayWeather[0].Morgens.w_FileName);
                Assert.Equal(0, weather.DayWeather[0].Mittags.w_FileName);
                Assert.Equal(11, weather.DayWeather[0].Mittags.tx);
                Assert.Equal(today, weather.DayWeather[0].Date.Date);
                // Evening code 61 is read as file number 60.
                Assert.Equal(60, weather.DayWeather[0].Abends.w_FileName);
                Assert.Equal(-2, weather.DayWeather[0].Morgens.tn);
                // Today has no 23:00 key, so day 0 has no valid night.
                Assert.False(weather.DayWeather[0].Nachts.Valid);
                Assert.Equal(75, weather.DayWeather[1].Nachts.w_FileName);
                // Days 0 and 1 have data, giving two valid days.
                Assert.Equal(2, weather.ValidDayWeather);

                weather.Write();   // what was read is written back to the same keys
                AWeather again = new AWeather();
                Assert.True(again.Read("PartsTest1"));
                Assert.Equal(-3.5, again.DayWeather[0].tn);
                Assert.Equal(4, again.DayWeather[0].Morgens.w_FileName);
                Assert.Equal(11, again.DayWeather[0].Mittags.tx);
                Assert.Equal(75, again.DayWeather[1].Nachts.w_FileName);
            }
            finally
            {
                // The false argument keeps cleanup from failing if the keys were never written.
                Registry.CurrentUser.DeleteSubKeyTree(city, false);
            }
        }

        // "a + b", "a - b" or "a × b"
        static int Solve(string question, out int[] numbers)
        {
            // The question has three space-separated parts: number, operator, number.
            string[] p = question.Split(' ');
            numbers = new[] { int.Parse(p[0]), int.Parse(p[2]) };
            // Anything other than + or - is taken as the multiplication sign.
            return p[1] == "+" ? numbers[0] + numbers[1] : p[1] == "-" ? numbers[0] - numbers[1] : numbers[0] * numbers[1];
        }

        [Fact]
        public void MathsAsksHarderSumsAtHigherDifficulty()
        {
            foreach (double difficulty in new[] { 0.5, 5.0 })
                for (int n = 0; n < 30; n++)
                {
                    string question; int[] results; int right, solved; int[] numbers;
                    // results holds the answers to choose from and right is the index of the
                    // correct one.
                    new Maths().AskQuestion(difficulty, out question, out results, out right);

                    solved = Solve(question, out numbers);
                    Assert.Equal(solved, results[right]);
                    // Exactly four answers, none of them repeated.
                    Assert.Equal(4, results.Distinct().Count());
                    // Easy questions have no multiplication and no number above 40; hard ones
                    // either multiply or use numbers of at least 26.
                    if (difficulty < 1)
                        Assert.True(question.Contains("×") == false && numbers.Max() <= 40, question);
                    else
                        Assert.True(question.Contains("×") || numbers.Min() >= 26, question);
                }
        }

        static void Clip(string path, int ms)
        {
            // 8000 samples per second at one byte each, so 150 ms gives 1200 data bytes.
            int rate = 8000, size = rate * ms / 1000;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // RIFF size is the 36 header bytes after this field plus the data length.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + size); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // fmt chunk of 16 bytes: PCM format 1, one channel, 8000 Hz, 8000 bytes per
                // second, block align 1, 8 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
                // The data chunk holds only zero bytes.
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(size); w.Write(new byte[size]);
            }
        }

        [Fact]
        public void SpeakingClockReadsOneClipPerWordOfAnInstalledTalker()
        {
            string folder = Path.Combine(GAlarm.Functions.StartupPath, "talking", "partstest");
            Directory.CreateDirectory(folder);
            // The format line names the words spoken in order; |hours24| stands for the hour.
            File.WriteAllText(Path.Combine(folder, "info.txt"), "name=Test\nformat=itis |hours24| oclock\n");
            // No clip is made for "and", so Read below must skip that word.
            foreach (string word in new[] { "itis", "7", "oclock", "am" }) Clip(Path.Combine(folder, word + ".wav"), 150);
            // The played file lists each clip as it plays; it is cleared so only this test's clips
            // show.
            File.Delete(State("played"));
            try
            {
                // Each talker is an ArrayList whose first item is its folder path; exactly one
                // must end in partstest.
                ArrayList talker = GAlarm.Functions.GetInstalledTalkers().Cast<ArrayList>().Single(t => ((string)t[0]).EndsWith("partstest"));
                Assert.Contains("format=itis |hours24| oclock", talker.Cast<string>());

                Talking.Directory = (string)talker[0];
                Talking talking = new Talking();
                string events = "";
                talking.ReadStart += () => events += "start ";
                talking.ReadStop += () => events += "stop";
                DateTime began = DateTime.Now;
                // The double space and the word "and" give no clip, so four clips play.
                talking.Read("itis 7  oclock and am");

                // At least 450 ms must pass, so the clips are played one after another rather than
                // skipped.
                Assert.True(DateTime.Now - began >= TimeSpan.FromMilliseconds(450));
                // One start and one stop event for the whole sentence, not one pair per word.
                Assert.Equal("start stop", events);
                Assert.Equal(new[] { "itis", "7", "oclock", "am" },
                    File.ReadAllLines(State("played")).Select(Path.GetFileNameWithoutExtension));

                // Stop from another thread ends the clip that plays and the rest of the sentence.
                Clip(Path.Combine(folder, "itis.wav"), 5000);
                File.Delete(State("played"));
                // Stop arrives 300 ms into the five-second first clip.
                new Thread(() => { Thread.Sleep(300); talking.Stop(); }).Start();
                began = DateTime.Now;
                talking.Read("itis 7 oclock");
                // Under three seconds means the long clip was cut short and nothing after it ran
                // to completion.
                Assert.True(DateTime.Now - began < TimeSpan.FromSeconds(3));
                // Only the first clip was recorded as played.
                Assert.Single(File.ReadAllLines(State("played")));
            }
            finally
            {
                // Removes the whole talking folder under StartupPath, not only the test talker.
                Directory.Delete(Path.Combine(GAlarm.Functions.StartupPath, "talking"), true);
            }
        }

        [Fact]
        public void RadioTurnsOnAndTheStoredPinUnlocksTheSim()
        {
            // Radio off reads as flight mode 1; the SIM starts locked with PIN 4321.
            Set("radio", "0");
            Set("sim_locked", "1");
            Set("sim_pin", "4321");
            FlightMode fm = new FlightMode();
            fm.Initialize();
            Assert.Equal(1, fm.IsFlightMode());

            fm.ToggleFlightMode();
            Assert.Equal(0, fm.IsFlightMode());
            // Leaving flight mode turns the radio on, which shows in the radio file.
            Assert.Equal("1", Get("radio"));

            string stored;
            using (TripleDES des = TripleDES.Create())
            using (MD5 md5 = MD5.Create())
            {
                // The key is the 16-byte MD5 of a fixed phrase; ECB with zero padding pads the 4
                // PIN bytes to one 8-byte block.
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("syvarel G-Alarm"));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.Zeros;
                byte[] pin = Encoding.UTF8.GetBytes("4321");
                stored = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(pin, 0, pin.Length));
            }
            // Decrypt3des must give back the PIN from the encrypted value; the zero padding bytes
            // come back as NULs and are removed.
            string pinnumber = Crypto.decrypt3des(stored, "").Replace("\0", "");
            Assert.Equal("4321", pinnumber);

            SIM sim = new SIM();
            Assert.True(sim.IsLocked());
            // A wrong PIN is refused and the SIM stays locked.
            Assert.False(sim.PIN("1111"));
            Assert.True(sim.IsLocked());
            Assert.True(sim.PIN(pinnumber));
            Assert.False(sim.IsLocked());

            fm.ToggleFlightMode();
            Assert.Equal(1, fm.IsFlightMode());
            // Shutdown ends the flight mode helper before the state files are deleted.
            fm.Shutdown();
            foreach (string f in new[] { "radio", "sim_locked", "sim_pin" }) File.Delete(State(f));
        }

        [Fact]
        public void DisplaySwitchesOffAndOnAndRotates()
        {
            // Power off and on are seen as 0 and 1 in the display file.
            DisplayCtrl.PowerOff();
            Assert.Equal("0", Get("display"));
            DisplayCtrl.PowerOn();
            Assert.Equal("1", Get("display"));

            // Rotating to 270 writes 270 to the orientation file and GetMode reads it back.
            PortraitMode.CheckMode(DMD.DMDO_270);
            Assert.Equal("270", Get("orientation"));
            Assert.Equal(270, PortraitMode.GetMode());
            PortraitMode.CheckMode(DMD.DMDO_0);
            Assert.Equal(0, PortraitMode.GetMode());

            using (Bitmap portrait = new Bitmap(2, 3))
            {
                portrait.SetPixel(0, 0, Color.Red);
                // Rotation is clockwise: a 2 by 3 image turned 270 degrees is 3 by 2, and its
                // top-left pixel moves to (0, 1).
                using (Bitmap b = Rotator.RotateImage(270, portrait))
                {
                    Assert.Equal(new Size(3, 2), b.Size);
                    Assert.Equal(Color.Red.ToArgb(), b.GetPixel(0, 1).ToArgb());
                }
                using (Bitmap b = Rotator.RotateImage(90, portrait))
                    Assert.Equal(Color.Red.ToArgb(), b.GetPixel(2, 0).ToArgb());
            }
            File.Delete(State("orientation"));
        }
    }
}
