using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Media;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.WindowsMobile.Status;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;


namespace GAlarm
{
    /// <summary>
    /// Native orientation flags: 270 degrees is 4, not 3. Cast straight into dmDisplayOrientation.
    /// </summary>
    public enum DMD { DMDO_0 = 0, DMDO_90 = 1, DMDO_180 = 2, DMDO_270 = 4 }

    public static class OEM
    {
        public const bool IsOEM = false;
    }

    public static class Variables
    {
        public static bool Debug = false;
        public static string CurrentSong = "";
    }

    
}
