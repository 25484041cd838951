using System;
using System.Drawing;
using System.IO;

namespace GAlarm
{
    /// <summary>
    /// Settings the pop-up shares between its classes. The texts come from the English language
    /// file that the alarm screen ships, languages\english.txt beside the program.
    /// </summary>
    class Variables
    {
        public static string TimeFormat = "HH:mm";
        public static string Skin = "default";
        public static Color FGColor = Color.FromArgb(247, 247, 247);
        public static double RatRat = 1;
        public static string[] Languages = LoadLanguage(Functions.StartupPath + @"\languages\english.txt");

        /// <summary>
        /// One "index=text" line per entry; "#" starts a comment and "\n" stands for a new line.
        /// Indices the file lacks stay null.
        /// </summary>
        public static string[] LoadLanguage(string file)
        {
            string[] lines = File.ReadAllLines(file, System.Text.Encoding.UTF8);
            string[] texts = new string[1000];
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 1) continue;
                texts[Convert.ToInt32(line.Substring(0, eq))] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
            return texts;
        }
    }
}
