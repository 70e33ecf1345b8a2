/*
 * Keeps a per-year list of holidays and named days in the shared static s_vHolidays and fills it
 * on demand. isHoliday looks for the year in the list, calls Request when it is absent, then
 * matches the exact date. Request downloads one year's calendar page as Shift_JIS HTML and scrapes
 * its month tables, cell by cell, into DayType entries. When that yields nothing, the first
 * failure replaces the list with the built-in XML resource through LoadHoliday, and later failures
 * add an empty placeholder for the year. SaveHoliday runs Request over a range of years and writes
 * the results to an XML file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Text;
using System.Threading.Tasks;

using ControlLibrary;

namespace FlipCalendar
{
    internal class Anniversary
    {
        /// <summary>
        /// Name of the XML file that SaveHoliday writes under the user's temp folder.
        /// </summary>
        private const string expFileName = "Anniversary.xml";
        /// <summary>
        /// Set after the first failed fetch has loaded the built-in list, so later failures add a
        /// placeholder instead of reloading; SaveHoliday sets it for its own run so its failures
        /// never reload.
        /// </summary>
        private static bool s_bLoadFile = false;
        /// <summary>
        /// Shared by every caller; holds fetched entries, built-in entries and placeholder entries
        /// whose month and day are 0.
        /// </summary>
        public static List<DayType> s_vHolidays = new List<DayType>();

        /// <summary>
        /// Returns true only when an entry for that exact date is marked as a holiday; named days
        /// that are not holidays, and dates missing from the list, give false.
        /// </summary>
        public static async Task<bool> isHoliday(DateTime date)
        {
            // This first search only asks whether any entry for the year exists, placeholders
            // included, so a year that already failed once is not fetched again.
            DayType aDay = s_vHolidays.Find(n => date.Year == n.nYear );
            if (null == aDay)
            {
                // A failed fetch may have loaded the built-in list, so the day is still looked up.
                await Request(date.Year);
            }
            // Placeholders carry month and day 0, so they never match a real date.
            aDay = s_vHolidays.Find(n => date.Year == n.nYear && date.Month == n.nMonth && date.Day == n.nDay);
            if (null == aDay)
            {
                return false;
            }
            return aDay.bHoliday;
        }
        /// <summary>
        /// Returns true when the year is already listed or the page gave at least one entry;
        /// otherwise returns false after loading the built-in list or adding a placeholder.
        /// </summary>
        public static async Task<bool> Request(int year)
        {
            // Years before 1948 are refused with no fetch and nothing added to the list.
            if (year < 1948)
                return false;
            // Any entry for the year counts, so a placeholder left by an earlier failure also
            // returns true here.
            if (0 <= s_vHolidays.FindIndex(y => y.nYear == year))
                return true;

            string uri = string.Format("https://tokyoaccent.com/calendar/{0}.htm", year);

            // Entries collect here first and join the shared list only if parsing found at least
            // one.
            List<DayType> aWork = new List<DayType>();

            bool result = false;

            try
            {
                // Any exception from the download or the parsing is swallowed below and treated as
                // no result.
                string html = await Libs.GetHtmlData(uri, Encoding.GetEncoding("shift_jis"));

                string[] strTr = new string[] { "</tr>" };
                string[] strTd = new string[] { "</td>" };

                if (!string.IsNullOrEmpty(html))
                {
                    List<string> aMonth = new List<string>();

                    int p = 0;
                    int s;
                    int e;

                    // <td align="center" で始まるセクションを求める
                    for (; ; )
                    {
                        // Each month block starts at one of two opening cell markers; the valign
                        // form is tried first, and the align form only when no valign marker
                        // remains after p.
                        s = html.IndexOf("<td valign=\"top\">", p);
                        if (s < 0)
                        {
                            s = html.IndexOf("<td align=\"center\" ", p);
                        }

                        if (s < 0)
                            break;

                        // </center></div></td>　で終了する
                        e = html.IndexOf("</center></div></td>", s);
                        // Without a closing marker the scan stops, and the last partial block is
                        // not taken.
                        if (e < 0)
                        {
                            break;
                        }
                        aMonth.Add(html.Substring(s, e - s));
                        // Searching resumes at the end marker, so each block is taken once.
                        p = e;
                    }

                    // Declared outside the month loop, so the check below keeps only the first
                    // cell of the whole year whose name contains 海の日.
                    bool bMonday = false;

                    foreach (var s1 in aMonth)
                    {
                        int month = 0;

                        // The month number sits just before 月</strong>; the search for '>' starts
                        // four characters back so one- and two-digit months are both found, e.g.
                        // "<strong>12月" gives "12"; without the marker month stays 0.
                        e = s1.IndexOf("月</strong>", 0);
                        if (0 < e)
                        {
                            s = s1.IndexOf(">", e - 4);
                            s++;
                            month = ConvertInt(s1.Substring(s, e - s));
                        }

                        // The first piece from the split on </tr> is skipped, so rows are read
                        // from the second one on.
                        bool bUnnecessary = true;
                        foreach (var s2 in s1.Split(strTr, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (bUnnecessary)
                            {
                                bUnnecessary = false;
                                continue;   // 無効
                            }

                            // Cell position in the row, starting at 0; a title-less red cell is
                            // skipped as Sunday only while this is still 0.
                            int nDay = 0;

                            foreach (var s3 in s2.Split(strTd, StringSplitOptions.RemoveEmptyEntries))
                            {
                                int day;

                                string name = string.Empty;
                                bool bHoliday = false;

                                // A title attribute supplies the day's name, and a name attribute
                                // in such a cell supplies the day number; any step that fails
                                // leaves day at 0 for the fallback below.
                                if (0 < (s = s3.IndexOf("title=\"")))
                                {
                                    s += 7;
                                    e = s3.IndexOf("\"", s);
                                    if (0 < e)
                                    {
                                        name = s3.Substring(s, e - s);
                                    }

                                    if (0 < (s = s3.IndexOf("name=\"")))
                                    {
                                        s += 6;
                                        e = s3.IndexOf("\"", s);
                                        if (0 < e)
                                        {
                                            day = ConvertInt(s3.Substring(s, e - s));
                                        }
                                        else
                                            day = 0;
                                    }
                                    else
                                        day = 0;
                                }
                                else
                                    day = 0;

                                // 赤文字?
                                if (0 < s3.IndexOf("color=\"#FF0000"))
                                {
                                    // Red text marks a holiday even when the cell has no title.
                                    bHoliday = true;
                                    // タイトルが無いとき
                                    if (0 == name.Length)
                                    {
                                        if (0 == nDay)
                                            continue;   // Sunday
                                        // Red cells past the first column that have no title get
                                        // this fixed name.
                                        name = "国民の休日";
                                    }
                                    // When the attributes gave no day, the number is read from the
                                    // cell's <strong> text through ConvertInt.
                                    if (0 == day)
                                    {
                                        if (0 < (s = s3.IndexOf("<strong>")))
                                        {
                                            s += 8;
                                            e = s3.IndexOf("</strong>", s);
                                            if (0 < e)
                                            {
                                                day = ConvertInt(s3.Substring(s, e - s));
                                            }
                                            else
                                                day = 0;
                                        }
                                        else
                                            day = 0;
                                    }
                                }

                                // Only red cells or cells with a title become entries; plain days
                                // are dropped.
                                if (bHoliday || 0 < name.Length)
                                {
                                    // A later cell whose name contains 海の日 is skipped, but its
                                    // column is still counted.
                                    if (0 <= name.IndexOf("海の日"))
                                    {
                                        if (bMonday)
                                        {
                                            nDay++;
                                            continue;
                                        }
                                        bMonday = true;
                                    }

                                    // Month comes from the block header and is 0 when the header
                                    // was missing or -1 when it could not be read.
                                    DayType work = new DayType()
                                    {
                                        nYear = year,
                                        nMonth = month,
                                        nDay = day,
                                        bHoliday = bHoliday,
                                        Name = name,
                                    };
                                    aWork.Add(work);
                                }

                                nDay++;
                            }
                        }
                    }
                    // A page that downloads but gives no entries counts as a failure.
                    result = 0 < aWork.Count;
                }
            }
            catch (Exception)
            {
            }

            if (result)
            {
                foreach (var item in aWork)
                {
                    s_vHolidays.Add(item);
                }
                return true;
            }
            // On failure the first call replaces the whole list with the built-in resource, which
            // also clears years fetched earlier; later calls add a placeholder so isHoliday and
            // Request stop retrying that year.
            if (!s_bLoadFile)
            {
                LoadHoliday(s_vHolidays);
                s_bLoadFile = true;
            }
            else
                s_vHolidays.Add(new DayType()
                {
                    nYear = year,
                    nMonth = 0,
                    nDay = 0,
                    bHoliday = false,
                    Name = string.Empty,
                });
            // Both fallbacks end here with false; isHoliday still looks the date up afterwards.
            return false;
        }
        /// <summary>
        /// Parses ASCII digits through int.TryParse, then the full-width forms of 1 to 12 by table,
        /// e.g. "１２" gives 12; anything else gives -1.
        /// </summary>
        private static int ConvertInt(string str)
        {
            int val;
            if (int.TryParse(str, out val))
                return val;
            if ("１" == str) return 1;
            if ("２" == str) return 2;
            if ("３" == str) return 3;
            if ("４" == str) return 4;
            if ("５" == str) return 5;
            if ("６" == str) return 6;
            if ("７" == str) return 7;
            if ("８" == str) return 8;
            if ("９" == str) return 9;
            if ("１０" == str) return 10;
            if ("１１" == str) return 11;
            if ("１２" == str) return 12;
            return -1;
        }

        /// <summary>
        /// Fetches years 2001 to 2029 one at a time, since the loop stops before MaxYear, and
        /// writes each entry as a Data element with a Holiday attribute, a Date and a Name.
        /// </summary>
        public static async Task<bool> SaveHoliday()
        {
            int StartYear = 2001;
            int MaxYear = 2030;

            string tempFile = Path.Combine(System.IO.Path.GetTempPath(), expFileName);
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            // With this set, a failed year adds a placeholder instead of loading the built-in
            // list, and the loop below reports it and moves on.
            s_bLoadFile = true;

            bool result = false;

            try
            {
                using (XmlWriter writer = XmlWriter.Create(tempFile, settings))
                {
                    writer.WriteStartElement("Anniversary");

                    for (int year = StartYear; year < MaxYear; year++)
                    {
                        // Clearing before each year leaves only that year's entries in the list
                        // for the writer to copy.
                        s_vHolidays.Clear();
                        if (!await Request(year))
                        {
                            MessageBox.Show(string.Format("{0}年 取得に失敗しました", year), "祝祭休日", MessageBoxButton.OK, MessageBoxImage.Error);
                            continue;
                        }

                        foreach (var item in s_vHolidays)
                        {
                            writer.WriteStartElement("Data");
                            writer.WriteAttributeString("Holiday", item.bHoliday.ToString());
                            // Month and day are zero-padded, e.g. year 2001, month 1, day 8 gives
                            // 20010108.
                            writer.WriteElementString("Date", string.Format("{0}{1:00}{2:00}", year, item.nMonth, item.nDay));
                            writer.WriteElementString("Name", item.Name);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                result = true;
            }
            catch (Exception)
            {
            }
            // Reset and clear afterwards so later isHoliday calls fetch years afresh and a failure
            // can load the built-in list again.
            s_bLoadFile = false;
            s_vHolidays.Clear();

            return result;
        }
        /// <summary>
        /// Replaces vList with every Data element of the embedded Anniversary.xml resource; returns
        /// false when reading throws, keeping whatever entries were read before the error.
        /// </summary>
        public static bool LoadHoliday(List<DayType> vList)
        {
            vList.Clear();

            Uri uri = new Uri(
              "pack://application:,,,/Resources/Anniversary.xml");

            try
            {
                // Xmlを読み込む
                using (var reader = XmlReader.Create(Application.GetResourceStream(uri).Stream))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Data")
                            {
                                if (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    vList.Add(getAnniversary(reader));
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Called with the reader on a Data start element; the Holiday attribute defaults to true
        /// when missing or not a bool, then Date and Name children are read up to the matching end
        /// tag.
        /// </summary>
        private static DayType getAnniversary(XmlReader reader)
        {
            DayType Work = new DayType();

            Work.bHoliday = bool.TryParse(reader.GetAttribute("Holiday"), out bool result) ? result : true;
            
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Data")
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Date":
                            // Date is read as an unsigned number and handed to App.getDate to fill
                            // the three date fields; an unparsable Date leaves them 0.
                            if (uint.TryParse(reader.ReadString(), out uint dat))
                            {
                                App.getDate(dat, out Work.nYear, out Work.nMonth, out Work.nDay);
                            }
                            break;
                        case "Name":
                            Work.Name = reader.ReadString();
                            break;
                        default:
                            break;
                    }
                }
            }
            return Work;
        }
    }
}
