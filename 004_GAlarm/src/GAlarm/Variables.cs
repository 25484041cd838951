/*
 * Holds program-wide state as static fields: the DMD orientation codes, a build flag, and
 * Variables, whose defaults stand until options and language texts are loaded. Static initializers
 * run in the order written, so the fields that call Functions do so when Variables is first
 * touched.
 */
using System;
using System.Drawing;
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
    /// Values match the native orientation codes that PortraitMode compares against
    /// dmDisplayOrientation, so they are bit values rather than a running count.
    /// </summary>
    public enum DMD { DMDO_0 = 0, DMDO_90 = 1, DMDO_180 = 2, DMDO_270 = 4 }

    public static class OEM
    {
        public const bool IsOEM = false;
    }

    public static class Variables
    {
        public static DateTime AlarmStartTime;
        /// <summary>
        /// Checked at the start of Debug.W; while it is false, no log file is written.
        /// </summary>
        public static bool Debug = false;
        public static string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static IntPtr BKLPower = IntPtr.Zero;
        public static double RatRat = 1.0;
        public static double RatX = 1.0;
        public static double RatY = 1.0;
        /// <summary>
        /// Drops the seconds from the culture's long time pattern, so h:mm:ss tt becomes h:mm tt; a
        /// pattern that writes its seconds any other way keeps them.
        /// </summary>
        public static string TimeFormat = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern.Replace(":ss", string.Empty).Replace(".ss", string.Empty);
        public static string RegKey = "";
        public static int TrialLeft;

        // options, read by Functions.LoadOptions under these names
        public static int PhoneStartAt = 0;
        public static bool PhoneAlwaysOn = false;
        public static bool OverSpeaker = false;
        public static string Language = "english";
        public static bool GSensor = false;
        public static bool FaceDownMuting = false;
        public static bool ShakeMuting = false;
        public static bool LightOnMuting = false;
        public static int FaceDownMode = 0;
        public static int ShakeMode = 0;
        public static int LightOnMode = 0;
        public static int LightSensorSensitivity = 1;
        public static double CalX = 0;
        public static double CalY = 0;
        public static double CalZ = 0;
        public static string Skin = "default";
        public static string Wallpaper = "";
        public static bool SwapSnooze = false;
        public static bool ShowMediaPlayer = true;
        public static bool ShowWeather = false;
        public static int BacklightOffSec = 0;
        public static bool AlarmBacklight = false;
        public static bool SnoozeBacklight = true;
        /// <summary>
        /// Near-white default foreground colour.
        /// </summary>
        public static Color FGColor = Color.FromArgb(247, 247, 247);

        public static double myArbitraryFeelGoodConstant = 300;
        /// <summary>
        /// Built from Functions.StartupPath when the class initializes, so the path stays fixed for
        /// the life of the program.
        /// </summary>
        public static string EmergencySound = Functions.StartupPath + "\\emergency.wav";
        public static string CurrentSong = "";

        // texts by number; english is read in first, so GetAlarm finds them before LoadLanguage runs
        public static string[] Languages = Functions.ReadLanguage(new string[300], "english");

        public static string[] Numbers = { "q", "x", "zv", "k", "j", "wq", "v", "fz", "qk", "xj", "vv", "zq", "kx", "jw", "qq", "xz", "wk", "zj", "vq", "kk", "jx", "qz", "xw", "zk", "vj" };
        public static string[] RNumbers = { "zx", "qj", "vk", "xq", "jz", "kv", "wz", "qx", "zw", "vx", "jq", "kz", "xv", "qw", "zz", "jk", "vw", "xk", "kq", "wj", "zv", "qv", "jj", "xx", "kw", "vz" };
    }

    
}
