/*
 * Represents one configured city with its metadata, current weather and a five-day forecast, all
 * kept under HKCU Software\syvarel\G-Weather\cities\<city code>. Read rebuilds the object from
 * that key: plain values give the metadata, a subkey named current gives CurrentWeather, and every
 * other subkey is parsed as a date whose day index and time pick a DayWeather entry and slot.
 * Write creates the key chain if needed, deletes all old subkeys and stores the metadata. It then
 * lets CurrentWeather and each valid day save their own subkeys. WriteOrder and WritePollen update
 * single values, Remove deletes the city's key, and CompareTo orders cities by OrderID.
 */
using System;
using System.Collections;
using System.Globalization;
using Microsoft.Win32;

namespace GWeather
{
    public class AWeather : IComparable
    {
        /// <summary>
        /// Key name under cities; Read sets it from its argument, and every write method builds its
        /// registry path from it.
        /// </summary>
        public string city_code = "";
        public string adm_1_code = "";
        public string plz = "";
        public string name = "";
        public string quarter = "";
        public string adm_4_name = "";
        public string adm_2_name = "";

        public double SonnenUntergang = 21.0;
        public double SonnenAufgang = 06.0;

        public ADate LastUpdate = new ADate();
        public ACurrentWeather CurrentWeather = new ACurrentWeather();
        /// <summary>
        /// Five days. Read fills only indexes 0 to 4 from DateID, matching this length, and
        /// replaces each entry with a fresh object before loading.
        /// </summary>
        public ADayWeather[] DayWeather = new ADayWeather[] { new ADayWeather(), new ADayWeather(), new ADayWeather(), new ADayWeather(), new ADayWeather() };
        /// <summary>
        /// Works as a stepper only: the getter always returns 0 and the assigned value is ignored.
        /// Setting it advances CurrentWeather.w to the next code whose text differs from the
        /// starting text and is not the unknown text Languages[34].
        /// </summary>
        public int NextWeather
        {
            get { return 0; }
            set {
                string a = CurrentWeather.ToString();
                // Stops below 110. Trace with distinct texts: from 9 (index 31), w moves to 10,
                // whose index 1 text differs, so w ends at 10. From 96, every code from 97 to 109
                // gives index 34, so the loop ends at 110 and the check below wraps w to 0.
                while (CurrentWeather.w < 110 && (a == CurrentWeather.ToString() || CurrentWeather.ToString() == Variables.Languages[34]))
                {
                    CurrentWeather.w++;
                }

                // Also catches the unset code 999, where the loop never runs, so stepping from an
                // unset record lands on 0.
                if (CurrentWeather.w >= 100)
                {
                    CurrentWeather.w = 0;
                }
            }
        }

        /// <summary>
        /// Counts the days with at least one loaded slot, for example 3 when only days 0 to 2 have
        /// forecasts.
        /// </summary>
        public int ValidDayWeather
        {
            get
            {
                int old = 0;
                for (int i = 0; i < DayWeather.Length; i++)
                {
                    if (DayWeather[i].Valid)
                    {
                        old++;
                    }
                }
                return old;
            }
        }

        /// <summary>
        /// Sort key for CompareTo; Write and WriteOrder store it as a DWORD, and Read reads it back
        /// with an int cast, defaulting to 0.
        /// </summary>
        public int OrderID = 0;

        /// <summary>
        /// Stays null unless Read finds a non-empty Pollen value or a caller sets it; Write and
        /// WritePollen store only its WMOID.
        /// </summary>
        public APollenArea Pollen;

        /// <summary>
        /// Write saves it as a string, and Read parses it back with Convert.ToInt32.
        /// </summary>
        public int MinutesFromGMT = 0;

        public int CurrentDay = 0;

        #region Verwaltung
        /// <summary>
        /// Empties and then deletes the city's key; nothing happens when that key does not exist. A
        /// failure on a single subkey or value is swallowed, so the remaining deletions still run.
        /// </summary>
        public static void Remove(String CityCode)
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + CityCode, true);
            if (Key != null)
            {
                ArrayList A = new ArrayList();
                foreach (string SubKeyName in Key.GetSubKeyNames())
                {
                    A.Add(SubKeyName);
                }
                foreach (string KeyValue in A)
                {
                    try { Key.DeleteSubKeyTree(KeyValue); }
                    catch { }
                }

                A = new ArrayList();
                foreach (string ValueName in Key.GetValueNames())
                {
                    A.Add(ValueName);
                }
                foreach (string KeyValue in A)
                {
                    try { Key.DeleteValue(KeyValue, false); }
                    catch { }
                }

                Key.Flush();
                Key.Close();

                // Once the contents are gone, the city key itself is deleted through its parent,
                // the cities key.
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                if (Key != null) { try { Key.DeleteSubKeyTree(CityCode); } catch { } }
                Key.Flush();
                Key.Close();
            }
        }

        /// <summary>
        /// Returns false, leaving the object unchanged, when the city key is missing; otherwise
        /// loads its values and subkeys and returns true.
        /// </summary>
        public bool Read(String CityCode)
        {
            var regPath = "Software\\syvarel\\G-Weather\\cities\\" + CityCode;
            RegistryKey Key = Registry.CurrentUser.OpenSubKey(regPath, false);
            if (Key == null)
            {
                return false;
            }
            OrderID = (int)Key.GetValue("OrderID", 0);
            city_code = CityCode;
            adm_1_code = (String)Key.GetValue("adm_1_code", "");
            plz = (String)Key.GetValue("plz", "");
            name = (String)Key.GetValue("name", "");
            quarter = (String)Key.GetValue("quarter", "");
            adm_4_name = (String)Key.GetValue("adm_4_name", "");
            adm_2_name = (String)Key.GetValue("adm_2_name", "");

            // An empty or absent value leaves Pollen as it was; it is not reset to null here.
            var pollenString = (String)Key.GetValue("Pollen", "");
            if (pollenString.Length > 0)
            {
                Pollen = new APollenArea();
                Pollen.Read(pollenString);
            }

            // Stored as a string by Write, so the default is also the string "0".
            MinutesFromGMT = Convert.ToInt32((String)Key.GetValue("MinutesFromGMT", "0"));

            LastUpdate.FromString((String)Key.GetValue("LastUpdate", ""));

            // Fresh day objects drop days from an earlier load, so days absent from the registry
            // read as invalid. CurrentWeather is not reset and keeps its earlier values when no
            // current subkey exists.
            for (int i = 0; i < DayWeather.Length; i++)
            {
                DayWeather[i] = new ADayWeather();
            }

            foreach (string SubKeyName in Key.GetSubKeyNames())
            {
                // Each subkey is opened by its full path and disposed in the finally block, even
                // when a cast or parse inside throws; such an exception still propagates out of
                // Read.
                RegistryKey SubKey = Registry.CurrentUser.OpenSubKey(regPath + @"\" + SubKeyName, false);
                #region Subcases

                try
                {
                    if (SubKey != null)
                    {
                        // Matched case-insensitively; Write saves the current record under the
                        // name Current.
                        if (SubKeyName.ToLower() == "current")
                        {
                            // Values are read in the forms SaveReg wrote: doubles as invariant
                            // strings and ints as DWORDs, with w defaulting to 999, the unset
                            // code.
                            CurrentWeather.t2 = Convert.ToDouble((String)SubKey.GetValue("t2", "0"), CultureInfo.InvariantCulture);
                            CurrentWeather.wd = (int)SubKey.GetValue("wd", 0);
                            CurrentWeather.ws = Convert.ToDouble((String)SubKey.GetValue("ws", 0), CultureInfo.InvariantCulture);
                            CurrentWeather.p = Convert.ToDouble((String)SubKey.GetValue("p", 0), CultureInfo.InvariantCulture);
                            CurrentWeather.pc = Convert.ToDouble((String)SubKey.GetValue("pc", 0), CultureInfo.InvariantCulture);
                            CurrentWeather.w = (int)SubKey.GetValue("w", 999);
                            CurrentWeather.tp = Convert.ToDouble((String)SubKey.GetValue("tp", 0), CultureInfo.InvariantCulture);
                            CurrentWeather.tn = Convert.ToDouble((String)SubKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                            CurrentWeather.tx = Convert.ToDouble((String)SubKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                            CurrentWeather.Valid = true;
                        }
                        else
                        {
                            // Any other subkey name is parsed as a date, and DateID gives the day
                            // index; names whose index falls outside 0 to 4 are skipped.
                            var Date = new ADate();
                            Date.FromString(SubKeyName);

                            var d = Date.DateID();
                            if (d >= 0 && d <= 4)
                            {
                                // Each of the day's keys sets the day's date, at midnight, as
                                // Write names the day's key after it.
                                DayWeather[d].Date.Date = Date.Date.Date;
                                // A name ending in -0-0-0 is the day key written by
                                // ADayWeather.Write and carries only tn and tx, so it does not
                                // make the day valid.
                                if (SubKeyName.EndsWith("-0-0-0"))
                                {
                                    DayWeather[d].tn = Functions.ToD((String)SubKey.GetValue("tn", "0"));
                                    DayWeather[d].tx = Functions.ToD((String)SubKey.GetValue("tx", "0"));
                                }
                                else if (Date.IsMorgens())
                                {
                                    // The first ADate time test that matches picks the slot; Write
                                    // names the slot keys 6, 12, 18 and 23 hours after the day's
                                    // date. Missing tnwc and txwc default to -999, the class's
                                    // unset marker, while the other doubles default to 0.
                                    DayWeather[d].Morgens.wd = (int)SubKey.GetValue("wd", 0);
                                    DayWeather[d].Morgens.ws = Convert.ToDouble((String)SubKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.p = Convert.ToDouble((String)SubKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.pc = Convert.ToDouble((String)SubKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.w = (int)SubKey.GetValue("w", 999);
                                    DayWeather[d].Morgens.tp = Convert.ToDouble((String)SubKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.tn = Convert.ToDouble((String)SubKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.tx = Convert.ToDouble((String)SubKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.tnwc = Convert.ToDouble((String)SubKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Morgens.txwc = Convert.ToDouble((String)SubKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);
                                    // Marks the slot as loaded, which makes DayWeather[d].Valid
                                    // true and lets a later Write save the slot again.
                                    DayWeather[d].Morgens.Valid = true;
                                }
                                else if (Date.IsMittags())
                                {
                                    DayWeather[d].Mittags.wd = (int)SubKey.GetValue("wd", 0);
                                    DayWeather[d].Mittags.ws = Convert.ToDouble((String)SubKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.p = Convert.ToDouble((String)SubKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.pc = Convert.ToDouble((String)SubKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.w = (int)SubKey.GetValue("w", 999);
                                    DayWeather[d].Mittags.tp = Convert.ToDouble((String)SubKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.tn = Convert.ToDouble((String)SubKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.tx = Convert.ToDouble((String)SubKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.tnwc = Convert.ToDouble((String)SubKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Mittags.txwc = Convert.ToDouble((String)SubKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);

                                    DayWeather[d].Mittags.Valid = true;
                                }
                                else if (Date.IsAbends())
                                {
                                    DayWeather[d].Abends.wd = (int)SubKey.GetValue("wd", 0);
                                    DayWeather[d].Abends.ws = Convert.ToDouble((String)SubKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.p = Convert.ToDouble((String)SubKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.pc = Convert.ToDouble((String)SubKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.w = (int)SubKey.GetValue("w", 999);
                                    DayWeather[d].Abends.tp = Convert.ToDouble((String)SubKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.tn = Convert.ToDouble((String)SubKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.tx = Convert.ToDouble((String)SubKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.tnwc = Convert.ToDouble((String)SubKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.txwc = Convert.ToDouble((String)SubKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Abends.Valid = true;
                                }
                                else if (Date.IsNachts())
                                {
                                    DayWeather[d].Nachts.wd = (int)SubKey.GetValue("wd", 0);
                                    DayWeather[d].Nachts.ws = Convert.ToDouble((String)SubKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.p = Convert.ToDouble((String)SubKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.pc = Convert.ToDouble((String)SubKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.w = (int)SubKey.GetValue("w", 999);
                                    DayWeather[d].Nachts.tp = Convert.ToDouble((String)SubKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.tn = Convert.ToDouble((String)SubKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.tx = Convert.ToDouble((String)SubKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.tnwc = Convert.ToDouble((String)SubKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.txwc = Convert.ToDouble((String)SubKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);
                                    DayWeather[d].Nachts.Valid = true;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (SubKey != null) SubKey.Dispose();
                }
                #endregion
            }
            Key.Close();
            return true;
        }

        /// <summary>
        /// Updates only OrderID, creating the key chain
        /// Software\syvarel\G-Weather\cities\&lt;code&gt; first if it is missing.
        /// </summary>
        public void WriteOrder()
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            if (Key == null)
            {
                // Builds the same level-by-level key chain as Write before the city key exists.
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software", true);
                    Key.CreateSubKey("syvarel").Close();
                    Key.Flush();
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                    Key.CreateSubKey("G-Weather").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                    Key.CreateSubKey("cities").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                }

                Key.CreateSubKey(city_code).Close();
                Key.Flush();
                Key.Close();
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            }

            Key.SetValue("OrderID", OrderID);

            Key.Flush();
            Key.Close();
        }

        public void WritePollen()
        {
            // Does nothing without a pollen area or with an empty WMOID. Otherwise it sets only
            // the Pollen value, creating the key chain the same way as Write.
            if (Pollen == null || Pollen.WMOID.Length < 1) return;

            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software", true);
                    Key.CreateSubKey("syvarel").Close();
                    Key.Flush();
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                    Key.CreateSubKey("G-Weather").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                    Key.CreateSubKey("cities").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                }

                Key.CreateSubKey(city_code).Close();
                Key.Flush();
                Key.Close();
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            }

            Key.SetValue("Pollen", Pollen.WMOID);

            Key.Flush();
            Key.Close();
        }

        /// <summary>
        /// Saves the full city record under the cities key, using city_code as the key name.
        /// </summary>
        public void Write()
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            if (Key == null)
            {
                // Creates the chain one level at a time: syvarel under Software, G-Weather under
                // it, cities under that, and finally the city key. Each level is reopened writable
                // after it is created.
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software", true);
                    Key.CreateSubKey("syvarel").Close();
                    Key.Flush();
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel", true);
                    Key.CreateSubKey("G-Weather").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                }
                Key.Close();

                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                if (Key == null)
                {
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", true);
                    Key.CreateSubKey("cities").Close();
                    Key.Flush();
                    Key.Close();
                    Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities", true);
                }

                Key.CreateSubKey(city_code).Close();
                Key.Flush();
                Key.Close();
                Key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + city_code, true);
            }

            // Every existing subkey is deleted before saving, so forecasts and the current record
            // from the previous save never mix with this one. Each slot key is then recreated by
            // the create-if-absent path in SaveReg.
            ArrayList A = new ArrayList();

            foreach (string SubKeyName in Key.GetSubKeyNames())
            {
                A.Add(SubKeyName);
            }
            foreach (string KeyValue in A)
            {
                try { Key.DeleteSubKeyTree(KeyValue); }
                catch { }
            }

            Key.SetValue("OrderID", OrderID);
            Key.SetValue("adm_1_code", adm_1_code);
            Key.SetValue("plz", plz);
            Key.SetValue("name", name);
            Key.SetValue("quarter", quarter);
            Key.SetValue("adm_4_name", adm_4_name);
            Key.SetValue("adm_2_name", adm_2_name);

            // Stored as a string, which Read parses with Convert.ToInt32.
            Key.SetValue("MinutesFromGMT", MinutesFromGMT.ToString());

            if (Pollen != null && Pollen.WMOID.Length > 0)
            {
                Key.SetValue("Pollen", Pollen.WMOID);
            }
            else
            {
                // With no pollen area, any old Pollen value is removed; the false argument avoids
                // an exception when the value is already absent.
                Key.DeleteValue("Pollen", false);
            }

            Key.SetValue("LastUpdate", LastUpdate.ToString());

            // The metadata is flushed and the key closed before the per-record saves, each of
            // which opens its own handle by path.
            Key.Flush();
            Key.Close();

            // Current is the name Read matches case-insensitively.
            if (CurrentWeather.Valid) { CurrentWeather.SaveReg(city_code + @"\Current"); }

            for (int i = 0; i < DayWeather.Length; i++)
            {
                if (DayWeather[i] != null && DayWeather[i].Valid)
                {
                    // The day key is named by the day's date, and each slot goes to a key at an
                    // offset from it. For a day at midnight the hours accumulate 6, 6, 6 and 5,
                    // giving 06:00, 12:00, 18:00 and 23:00. SaveReg skips any slot whose Valid is
                    // false.
                    DayWeather[i].Write(city_code + @"\" + DayWeather[i].Date.ToString());
                    var Date = new ADate();
                    Date.Date = DayWeather[i].Date.Date;
                    Date.Date = Date.Date.AddHours(6);
                    DayWeather[i].Morgens.SaveReg(city_code + @"\" + Date.ToString());
                    Date.Date = Date.Date.AddHours(6);
                    DayWeather[i].Mittags.SaveReg(city_code + @"\" + Date.ToString());
                    Date.Date = Date.Date.AddHours(6);
                    DayWeather[i].Abends.SaveReg(city_code + @"\" + Date.ToString());
                    Date.Date = Date.Date.AddHours(5);
                    DayWeather[i].Nachts.SaveReg(city_code + @"\" + Date.ToString());
                }
            }
        }
        #endregion

        #region IComparable-Implementierung
        /// <summary>
        /// Orders ascending by OrderID, so 2 sorts before 5; anything that is not an AWeather, null
        /// included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is AWeather)
            {
                AWeather Ort = (AWeather)obj;
                return OrderID.CompareTo(Ort.OrderID);
            }

            throw new ArgumentException("object is not valid");
        }
        #endregion
    }
}
