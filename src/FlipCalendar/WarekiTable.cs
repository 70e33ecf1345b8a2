/*
 * Loads an era table from an embedded HTML-like resource into a static list and turns a Western
 * year and month into a 和暦 label. TableLoad must run first; until it has added rows, getWareki
 * finds nothing and returns false. Rows are used in table order: getWareki searches from the last
 * row backwards and steps back one row for months before an era's start.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;


namespace FlipCalendar
{
  //=========================================================================
  /// <summary>
  /// 和暦関係ユーティリティ
  /// </summary>
  public class WarekiTable
  {
    /// <summary>
    /// start packs month and day as month*100+day, so 4/12 becomes 412. begin and end are inclusive
    /// years, and end is 9999 for an open range.
    /// </summary>
    public struct WarekiData
    {
      public string Jidai;     // 時代
      public string Nengo;     // 年号
      public string Yomigana;  // ヨミガナ
      public int begin;        // 開始年
      public int end;          // 終了年
      public int start;        // 開始日(月日 MM/dd)
      public string Bikou;     // 備考
    }

    private static List<WarekiData> s_vWareki = new List<WarekiData>();

    public static string[] s_vZodiac = new string[] { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };

    //=========================================================================
    /// <summary>
    /// 和暦取得
    /// </summary>
    /// <param name="year">西暦</param>
    public static bool getWareki(int year, int month, out string name)
    {
      name = string.Empty;
      if (0 == s_vWareki.Count)
      {
        return false;
      }

      // Searching from the last row means that in a year shared by two eras the later one is found
      // first; the month test below may then step back to the earlier one.
      for (int i = s_vWareki.Count - 1; 0 <= i; i--)
      {
        if (s_vWareki[i].begin <= year && year <= s_vWareki[i].end)
        {
          int no = i;
          // 改元月より前のときは1つ前の年号
          if (s_vWareki[i].begin == year && s_vWareki[i].start / 100 > month)
          {
            // Only the month is compared. With start 412 and month 3, 4 > 3 selects the previous
            // era, while month 4 already gives the new one.
            no--;
          }
          if (no < 0)
          {
            return false;
          }

          if (year == s_vWareki[no].begin)
          {
            name = s_vWareki[no].Nengo + "元年";
          }
          else
          {
            // The year count is 1-based from begin, so begin 100 and year 102 give 3.
            name = string.Format("{0}{1}年", s_vWareki[no].Nengo, year - s_vWareki[no].begin + 1);
          }
          // The zodiac index is (year + 8) % 12; for year 4 that is 12 % 12 = 0, the first entry.
          name += "(" + WarekiTable.s_vZodiac[(year + 8) % 12] + ")";

          if (year < 1868)
          {
            name += " (" + s_vWareki[no].Jidai + "時代)";
          }
          if (s_vWareki[no].begin == year)
          {
            // Shown only in the era's first year, splitting start back into month (start / 100)
            // and day (start % 100).
            name += string.Format(" 改元日({0}月{1}日)", s_vWareki[no].start / 100, s_vWareki[no].start % 100);
          }

          return true;
        }
      }

      return false;
    }
    //=========================================================================
    /// <summary>
    /// 和暦テーブルロード
    /// </summary>
    public static bool TableLoad()
    {
      // Cleared first, so a reload replaces the table. On an exception the method returns false,
      // and the rows read so far stay in the list.
      s_vWareki.Clear();
      Uri uri = new Uri("pack://application:,,,/Resources/WarekiTable.res", UriKind.Absolute);

      List<string> ary = new List<string>();
      string str;
      string strJidai = string.Empty;

      try
      {
        using (System.IO.StreamReader sr = new System.IO.StreamReader(Application.GetResourceStream(uri).Stream, System.Text.Encoding.UTF8))
        {
          while (null != (str = sr.ReadLine()))
          {
            // テーブルの一行
            if (0 <= str.IndexOf("</TABLE>"))
            {
              break;
            }
            if (0 <= str.IndexOf("<TR>"))
            {
              ary.Clear();
              // From each cell line, takes the text between the tag's closing '>' and the next
              // '</TD', stopping at '</TR>'; rows without TD cells add nothing and are skipped.
              while (null != (str = sr.ReadLine()))
              {
                int start = str.IndexOf("<TD");
                if (0 <= start)
                {
                  start = str.IndexOf(">", start) + 1;
                  int end = str.Substring(start).IndexOf("</TD");
                  ary.Add(str.Substring(start, end));
                }
                if (0 <= str.IndexOf("</TR>"))
                {
                  break;
                }
              }

              if (0 != ary.Count)
              {
                // A seven-cell row carries a new period name in cell 1. Removing that cell lines
                // the row up with six-cell rows, which reuse the last name seen.
                if (7 == ary.Count)
                {
                  strJidai = ary[1];
                  ary.RemoveAt(1);
                }

                int idx;
                int year, month, day;
                WarekiData data = new WarekiData();

                {
                  data.Jidai = strJidai;
                  data.Nengo = ary[1];
                  string temp = ary[3];
                  // The year cell is 'begin～end' or a single year. An empty end after '～' means
                  // open-ended and becomes 9999; a part that does not parse leaves its field at 0.
                  if (0 <= (idx = temp.IndexOf('～')))
                  {
                    if (int.TryParse(temp.Substring(0, idx), out year))
                    {
                      data.begin = year;
                    }
                    if (int.TryParse(temp.Substring(idx + 1), out year)) // 末までで分からないとき
                    {
                      data.end = year;
                    }
                    else if(0 == temp.Substring(idx + 1).Length)
                    {
                      data.end = 9999;
                    }
                  }
                  else
                  {
                    if (int.TryParse(temp, out year))
                    {
                      data.begin = year;
                      data.end = year;
                    }
                  }
                }

                {
                  string temp = ary[4];
                  idx = 0;
                  // The start cell is 'month/day'; if either part fails to parse, start stays 0.
                  if (0 <= temp.IndexOf('/', idx))
                  {
                    idx = temp.IndexOf('/', idx);
                    if (int.TryParse(temp.Substring(0, idx), out month) && int.TryParse(temp.Substring(idx + 1), out day))
                    {
                      data.start = month * 100 + day;
                    }
                  }
                }

                s_vWareki.Add(data);
              }
            }
          }
        }
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }
  }
}
