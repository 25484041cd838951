/*
 * Runs ga_clean.exe under Mono as a separate process, with a long-lived process whose command line
 * names GAlarmScreen.exe and with the Running value under the alarm program's registry key. The
 * first test expects the XMEInst* folders under the Volatile folder to be removed, any other
 * folder to stay, and the named process to end when Running is 0. The second test expects that
 * process to survive when the key is missing or Running is 1.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GaClean.Tests
{
    // Runs ga_clean.exe itself, as GAlarmScreen starts it after an alarm.
    public class GaCleanTests
    {
        /// <summary>
        /// Rooted path with backslashes, used as is by Directory calls under Mono in the tests
        /// below.
        /// </summary>
        const string Volatile = @"\Application Data\Volatile";

        static Process Start(string file, string args)
        {
            // No shell, so the file is started directly and the Process object refers to that
            // child itself.
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
        }

        // A process that the device stand-in lists as GAlarmScreen.exe, as Mono runs it.
        static Process FakeScreen()
        {
            // The trailing word becomes the script's $0, so it appears in the bash command line;
            // the ": " after sleep keeps bash from handing the process over to sleep, so that
            // command line lasts the full 60 seconds.
            return Start("bash", "-c \"sleep 60; :\" GAlarmScreen.exe");
        }

        static void RunGaClean()
        {
            // The path is quoted in case BaseDirectory holds spaces, and one empty argument
            // follows it.
            Process p = Start("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ga_clean.exe") + "\" \"\"");
            // Fails the test if ga_clean has not exited within 30 seconds.
            Assert.True(p.WaitForExit(30000));
        }

        [Fact]
        public void RemovesTheMediaFoldersAndEndsTheScreenWhenNoAlarmRuns()
        {
            Directory.CreateDirectory(Volatile + @"\XMEInst1\sub");
            Directory.CreateDirectory(Volatile + @"\XMEInst2");
            Directory.CreateDirectory(Volatile + @"\Other");
            // Running 0 stands for no alarm ringing, the case in which the screen is to be ended.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Alarm"))
                k.SetValue("Running", 0, RegistryValueKind.DWord);
            Process screen = FakeScreen();

            RunGaClean();

            Assert.True(screen.WaitForExit(5000));
            // Both XMEInst folders must be gone, including the one with a subfolder.
            Assert.Empty(Directory.GetDirectories(Volatile, "XMEInst*"));
            Assert.True(Directory.Exists(Volatile + @"\Other"));
        }

        [Fact]
        public void LeavesTheScreenRunningWhileAnAlarmRingsOrWithoutSettings()
        {
            Process screen = FakeScreen();
            try
            {
                // The false argument makes a missing key no error, so this covers a fresh registry
                // without settings.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\G-Alarm", false);
                RunGaClean();
                Assert.False(screen.HasExited);

                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Alarm"))
                    k.SetValue("Running", 1, RegistryValueKind.DWord);
                RunGaClean();
                Assert.False(screen.HasExited);
            }
            finally
            {
                // Killed in finally because the fake screen would otherwise keep running for 60
                // seconds after a failure.
                screen.Kill();
            }
        }
    }
}
