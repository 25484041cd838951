/*
 * Holds weather records and saves them as values under per-city registry keys below HKCU
 * Software\syvarel\G-Weather\cities. AForecastWeather carries a weather code w plus wind,
 * precipitation and temperature fields. It maps the code to a text from Variables.Languages and
 * saves itself with SaveReg. ACurrentWeather adds t2 and extends SaveReg. ADayWeather groups four
 * AForecastWeather slots with a day's extremes and writes only those extremes itself. SaveReg and
 * Write expect a path made of a city code, a backslash and a child name, and create that child
 * under an existing city key when it is absent.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Globalization;

namespace GWeather
{
    public class AForecastWeather
    {
        /// <summary>
        /// Starts at 999, a code neither mapping lists, so w_FileName gives 999 and ToString gives
        /// Variables.Languages[34] until a real code is set.
        /// </summary>
        public int w = 999;
        /// <summary>
        /// The temperature fields start at -999.0 as the not-set marker; AWeather.Read also uses
        /// -999 as the default when tnwc or txwc is absent from the registry.
        /// </summary>
        public double tn = -999.0;
        public double tx = -999.0;
        public double tnwc = -999.0;
        public double txwc = -999.0;

        public int wd;
        public double ws;
        public double p;
        public double pc;
        public double tp;

        /// <summary>
        /// Set by the reader once the slot was loaded; SaveReg writes nothing while it is false,
        /// and ADayWeather.Valid ORs it over the four slots.
        /// </summary>
        public Boolean Valid;

        /// <summary>
        /// Collapses related codes onto one representative: 4, 40 and 45 all give 4, and 66, 68 and
        /// 83 give 66; any unlisted code gives 999. The grouping is coarser than ToString's, so 68
        /// gives 66 here but has its own text index 17 there.
        /// </summary>
        public int w_FileName
        {
            get
            {
                int ww = this.w;
                int ff = 999;
                if (ww == 0) { ff = 0; }
                else if (ww == 1 || ww == 10) { ff = 1; }
                else if (ww == 2 || ww == 20) { ff = 2; }
                else if (ww == 3 || ww == 30) { ff = 3; }
                else if (ww == 4 || ww == 40 || ww == 45) { ff = 4; }
                else if (ww == 48 || ww == 49) { ff = 48; }
                else if (ww == 5 || ww == 50 || ww == 53) { ff = 5; }
                else if (ww == 51) { ff = 51; }
                else if (ww == 55) { ff = 55; }
                else if (ww == 56) { ff = 56; }
                else if (ww == 57) { ff = 57; }
                else if (ww == 6 || ww == 63) { ff = 6; }
                else if (ww == 60 || ww == 61) { ff = 60; }
                else if (ww == 65) { ff = 65; }
                else if (ww == 66 || ww == 68 || ww == 83) { ff = 66; }
                else if (ww == 67 || ww == 69 || ww == 84) { ff = 67; }
                else if (ww == 7 || ww == 73) { ff = 7; }
                else if (ww == 70 || ww == 71 || ww == 85) { ff = 70; }
                else if (ww == 75 || ww == 86) { ff = 75; }
                else if (ww == 8 || ww == 81) { ff = 8; }
                else if (ww == 80) { ff = 80; }
                else if (ww == 82) { ff = 82; }
                else if (ww == 9 || ww == 90) { ff = 9; }
                else if (ww == 95) { ff = 95; }
                else if (ww == 96) { ff = 96; }
                else { ff = 999; }
                return ff;
            }
        }

        /// <summary>
        /// Applies the static mapping to the instance's current code, which NextWeather in AWeather
        /// uses to compare texts while it steps w.
        /// </summary>
        public override string ToString()
        {
            return ToString(w);
        }

        /// <summary>
        /// Maps a code to one of the Variables.Languages indexes 0 to 34. Several codes share an
        /// index (1 and 10 both give 1), and every unlisted code, the default 999 included, gives
        /// index 34, which NextWeather treats as the unknown text.
        /// </summary>
        public static string ToString(int Code)
        {
            if (Code == 0) { return Variables.Languages[0]; }
            else if (Code == 1 || Code == 10) { return Variables.Languages[1]; }
            else if (Code == 2 || Code == 20) { return Variables.Languages[2]; }
            else if (Code == 3 || Code == 30) { return Variables.Languages[3]; }
            else if (Code == 4 || Code == 40 || Code == 45) { return Variables.Languages[4]; }
            else if (Code == 48 || Code == 49) { return Variables.Languages[5]; }
            else if (Code == 5 || Code == 50 || Code == 53) { return Variables.Languages[6]; }
            else if (Code == 51) { return Variables.Languages[7]; }
            else if (Code == 55) { return Variables.Languages[8]; }
            else if (Code == 56) { return Variables.Languages[9]; }
            else if (Code == 57) { return Variables.Languages[10]; }
            else if (Code == 6) { return Variables.Languages[11]; }
            else if (Code == 60 || Code == 61) { return Variables.Languages[12]; }
            else if (Code == 63) { return Variables.Languages[13]; }
            else if (Code == 65) { return Variables.Languages[14]; }
            else if (Code == 66) { return Variables.Languages[15]; }
            else if (Code == 67) { return Variables.Languages[16]; }
            else if (Code == 68) { return Variables.Languages[17]; }
            else if (Code == 69) { return Variables.Languages[18]; }
            else if (Code == 7) { return Variables.Languages[19]; }
            else if (Code == 70 || Code == 71) { return Variables.Languages[20]; }
            else if (Code == 73) { return Variables.Languages[21]; }
            else if (Code == 75) { return Variables.Languages[22]; }
            else if (Code == 8) { return Variables.Languages[23]; }
            else if (Code == 80) { return Variables.Languages[24]; }
            else if (Code == 81) { return Variables.Languages[25]; }
            else if (Code == 82) { return Variables.Languages[26]; }
            else if (Code == 83) { return Variables.Languages[27]; }
            else if (Code == 84) { return Variables.Languages[28]; }
            else if (Code == 85) { return Variables.Languages[29]; }
            else if (Code == 86) { return Variables.Languages[30]; }
            else if (Code == 9 || Code == 90) { return Variables.Languages[31]; }
            else if (Code == 95) { return Variables.Languages[32]; }
            else if (Code == 96) { return Variables.Languages[33]; }
            else { return Variables.Languages[34]; }
        }

        /// <summary>
        /// Writes the slot's fields as values of the key at Path. The ints w and wd are stored as
        /// DWORDs and the doubles as invariant-culture strings, the forms AWeather.Read casts and
        /// parses back.
        /// </summary>
        public virtual void SaveReg(String Path)
        {
            if (!Valid)
            {
                return;
            }
            
            // Path is relative to the cities key, for example the city code, a backslash and the
            // slot's time-based key name.
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path, true);
            // When the slot key is absent, the part before the first backslash names the city key
            // and the rest is created as its child. If the city key is also absent, nothing is
            // created, the reopen yields null and nothing is written.
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path.Substring(0, Path.IndexOf(@"\")), true);
                if (Key != null)
                {
                    Key.CreateSubKey(Path.Substring(Path.IndexOf(@"\") + 1)).Close();
                    Key.Flush();
                    Key.Close();
                }

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path, true);
            }

            if (Key != null)
            {
                Key.SetValue("wd", wd);
                // Invariant culture keeps a dot as the decimal separator, so 2.5 is stored as
                // "2.5" on any locale and Read's invariant parse round-trips it.
                Key.SetValue("ws", ws.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("p", p.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("pc", pc.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("w", w);
                Key.SetValue("tp", tp.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("tn", tn.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("tx", tx.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("tnwc", tnwc.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("txwc", txwc.ToString(CultureInfo.InvariantCulture));
                Key.Flush();
                Key.Close();
            }
        }
    }

    public class ACurrentWeather : AForecastWeather
    {
        public double t2 = -999.0;

        /// <summary>
        /// Runs the base first because the base creates the key, then reopens it to add t2. If the
        /// base returned early for an invalid record, t2 is still written whenever the key already
        /// exists.
        /// </summary>
        public override void SaveReg(String Path)
        {
            base.SaveReg(Path);

            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path, true);
            if (Key != null)
            {
                Key.SetValue("t2", t2.ToString(CultureInfo.InvariantCulture));
                
                Key.Flush();
                Key.Close();
            }
        }
    }

    /// <summary>
    /// One forecast day: the day's minimum and maximum plus four time-of-day slots, each saved to
    /// its own key by AWeather.Write.
    /// </summary>
    public class ADayWeather
    {
        public ADate Date = new ADate();
        public double tx = -999.0;
        public double tn = -999.0;

        public AForecastWeather Morgens = new AForecastWeather();
        public AForecastWeather Mittags = new AForecastWeather();
        public AForecastWeather Abends = new AForecastWeather();
        public AForecastWeather Nachts = new AForecastWeather();

        /// <summary>
        /// True if at least one slot was loaded. A day that only has tn and tx from its day key
        /// counts as invalid and is skipped by AWeather.Write.
        /// </summary>
        public Boolean Valid
        {
            get
            {
                return (Morgens.Valid || Mittags.Valid || Abends.Valid || Nachts.Valid);
            }
        }

        /// <summary>
        /// Uses the same path form and create-if-absent steps as SaveReg, but stores only tn and
        /// tx; the slots are saved by separate SaveReg calls in AWeather.Write.
        /// </summary>
        public void Write(String Path)
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path, true);
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path.Substring(0, Path.IndexOf(@"\")), true);
                if (Key != null)
                {
                    Key.CreateSubKey(Path.Substring(Path.IndexOf(@"\") + 1)).Close();
                    Key.Flush();
                    Key.Close();
                }
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + Path, true);
            }

            if (Key != null)
            {
                Key.SetValue("tn", tn.ToString(CultureInfo.InvariantCulture));
                Key.SetValue("tx", tx.ToString(CultureInfo.InvariantCulture));
                Key.Flush();
                Key.Close();
            }
        }
    }
}
