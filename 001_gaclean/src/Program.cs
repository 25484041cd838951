/*
 * Removes leftover XMEInst* folders under \Application Data\Volatile, then, after a two-second
 * pause, ends galarmscreen.exe when the application's registry value Running is 0.
 */
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace ga_clean
{
    class Program
    {
        static void Main(string[] args)
        {
            #region Cleanup

            try
            {
                string filter = @"XMEInst*";
                string[] getdirs = Directory.GetDirectories(@"\Application Data\Volatile", filter);
                foreach (var d in getdirs)
                {
                    // Each folder is deleted recursively; a failure on one is swallowed so the
                    // rest are still tried.
                    try { Directory.Delete(d, true); }
                    catch { }
                }
            }
            catch { }

            Thread.Sleep(2000);

            // If the key is missing, nothing is killed; a missing Running value defaults to 0,
            // which does kill the process.
            RegistryKey cu = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", false);
            if (cu != null)
            {
                int running = (int)cu.GetValue("Running", 0);
                cu.Close();
                if (running == 0)
                    AProcess.Kill("galarmscreen.exe");
            }


            #endregion
        }
    }
}
