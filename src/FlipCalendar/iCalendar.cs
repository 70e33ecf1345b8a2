/*
 * Converts schedule entries between iCalendar files, FlipCalendar memo text and a list of Data.
 * Read scans the lines of a VCALENDAR and builds one Data from the DTSTART, DTEND, SUMMARY and
 * DESCRIPTION of each VEVENT. Parser splits a memo into blocks on "------" lines and picks times
 * such as "9:30～10:00" out of each block. Write outputs the selected ConvertDlg rows as VEVENTs
 * with UTC times. Each public method clears Message first and leaves a status or error text in it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using IcsConvert;

namespace FlipCalendar
{
	public class iCalendar
	{
		public string Message { get; private set; }
		private const string LongTerm = "日をまたぐ予定が存在しました";
		private const string FormatErr = "iCalendarの形式が誤りです";
		private const string EmptyData = "変換できるデータがありません";
		private const string FileIOErr = "変換中にエラーが発生しました";
		private const string TimeEmpty = "時間指定の無いデータを変換しました";

		#region データクラス部

		public class Data
		{
			public DateTime STime;
			public DateTime ETime;
			public string Summary;
			public string Description;
			public bool Done;

			public Data(DateTime st, DateTime et, string sum = "", string des = "" )
			{
				STime = st;
				ETime = et;
				Summary = sum;
				Description = des;
				Done = true;
			}

			/// <summary>
			/// True only when the entry starts at midnight and ends at exactly the next midnight,
			/// which is a whole-day entry.
			/// </summary>
			public bool OneDay
			{
				get
				{
					var one = new DateTime(STime.Year, STime.Month, STime.Day);
					if (STime == one && ETime == one.AddDays(1)) return true;
					return false;
				}
			}

			public bool Longterm
			{
				get
				{
					// True when start and end fall on different calendar days and the entry is not
					// a whole-day one. For example, 10:00 to 09:00 on the following day counts,
					// but midnight to the next midnight does not.
					if (((STime.Year != ETime.Year) || (STime.Month != ETime.Month) || (STime.Day != ETime.Day)) && (!OneDay)) return true;
					return false;
				}
			}

			/// <summary>
			/// Chooses one of four layouts: multi-day (summary, end date, start time), whole-day
			/// (summary only), a single point in time, or a range joined by "～". For example, "会議"
			/// from 9:00 to 10:30 with no description gives "会議\n9:00～10:30". The description is
			/// appended only when it is non-empty.
			/// </summary>
			public string Message()
			{
				string msg;
				if (Longterm)
				{
					var eDate = ETime.ToString("M月d日まで");
					if (0 < Description.Length) msg = string.Format("{0} - ({1})\n{2:H:mm}\n{3}", Summary, eDate, STime, Description);
					else msg = string.Format("{0} - ({1})\n{2:H:mm}", Summary, eDate, STime);
				}
				else if (OneDay)
				{
					if (0 < Description.Length) msg = Summary + "\n" + Description;
					else msg = Summary;
				}
				else if (STime == ETime)
				{
					if (0 < Description.Length) msg = string.Format("{0}\n{1:H:mm}\n{2}", Summary, STime, Description);
					else msg = string.Format("{0}\n{1:H:mm}", Summary, STime);
				}
				else
				{
					if (0 < Description.Length) msg = string.Format("{0}\n{1:H:mm}～{2:H:mm}\n{3}", Summary, STime, ETime, Description);
					else msg = string.Format("{0}\n{1:H:mm}～{2:H:mm}", Summary, STime, ETime);
				}
				return msg;
			}
		}
		#endregion

		/// <summary>
		/// iCalファイル　→　内部形式として読み取る
		/// </summary>
		public bool Read(string file, out List<Data> vList)
		{
			Message = string.Empty;
			vList = new List<Data>();
			try
			{
				using (var fs = File.OpenRead(file))
				using (var r = new StreamReader(fs))
				{
					bool is_Cal = false;
					bool is_Event = false;
					bool is_sTime = false;
					bool is_eTime = false;
					bool is_Ver = false;
					bool is_Alarm = false;
					// These are the fallback times when an event has no usable DTSTART or DTEND
					// line.
					DateTime sTime = DateTime.Now, eTime = DateTime.Now;
					string sum = string.Empty, desc = string.Empty;

					while (true)
					{
						string line = r.ReadLine();
						// Reading stops at the first empty line as well as at end of file, so a
						// blank line ends the scan even inside the calendar.
						if (string.IsNullOrEmpty(line)) break;

						// Lines before BEGIN:VCALENDAR are skipped. Once it has been seen, is_Cal
						// stays true.
						if (!is_Cal) 
						{
							if (BeginVCL != line) continue; 
						}
						is_Cal = true;
						if (is_Event || BeginVEV == line)
						{
							is_Event = true;
							// アラーム内の SUMMARY/DESCRIPTION は予定のものではない
							if (BeginVAL == line) is_Alarm = true;
							if (EndVAL == line) is_Alarm = false;
							// 開始日時
							if (!is_sTime && 0 <= line.IndexOf(DTStart))
							{
								is_sTime = true;
								DateTime st;
								if (DateParse(Split(line), out st)) sTime = st; // 異常値を無視します。
							}
							// 終了日時
							if (!is_eTime && 0 <= line.IndexOf(DTEnd))
							{
								is_eTime = true;
								DateTime et;
								if (DateParse(Split(line), out et)) eTime = et; // 異常値を無視します。
							}
							// 件名
							if (!is_Alarm && 0 <= line.IndexOf(Summary)) sum = Split(line);
							// 詳細
							if (!is_Alarm && 0 <= line.IndexOf(Descript)) desc = Split(line).Replace("\\n", "\n");
							// 詳細終了時
							if (EndVEV == line)
							{
								// An event with no SUMMARY is still added, under the title "無題".
								if (sum.Length == 0) sum = "無題";
								var data = new Data(sTime, eTime, sum, desc);
								vList.Add(data);
								// This is a warning, not an error: Read still returns true with
								// this text in Message.
								if (data.Longterm) Message = LongTerm;
								is_Event = false;
								is_sTime = false;
								is_eTime = false;
								// The per-event state is reset so the next VEVENT starts with
								// fresh defaults.
								sTime = DateTime.Now;
								eTime = DateTime.Now;
								sum = string.Empty;
								desc = string.Empty;
							}
						}
						// バージョン情報
						if (!is_Ver && 0 <= line.IndexOf(Version))
						{
							var split = Split(line);
							double ver = 0;
							// The version test runs on every line, inside events too. A value such
							// as "VERSION:2.0" parses as 2.0 and passes.
							if (double.TryParse(split, out ver) && 2.0 <= ver) is_Ver = true;
						}
						// 終了時
						if (EndVCL == line) break;
					}
					// The format error is checked before the empty-list error, and it overwrites
					// any LongTerm warning.
					if (!is_Ver || !is_Cal)
					{
						this.Message = FormatErr;
						return false;
					}
					if (vList.Count == 0)
					{
						this.Message = EmptyData;
						return false;
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while opening or reading, for example a missing file, ends up here,
				// with the exception text appended.
				this.Message = FileIOErr + "\n" + e.Message;
				return(false);
			}			
			return(true);
		}

		#region Staticデータ部

		/// <summary>
		/// The same pattern is used for writing and for parsing in DateParse, so Read accepts the
		/// times that Write produces.
		/// </summary>
		private const string TimeForm = "yyyyMMddTHHmmssZ";
		/// <summary>
		/// Builds "yyyy-MM-dd HH:mm:00" text, which DateTime.TryParse then validates, so an hour of
		/// 25 or a minute of 61 is rejected.
		/// </summary>
		private const string DTString = "{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:00";
		
		private const string BeginVCL	= "BEGIN:VCALENDAR";            // 開始
		private const string ProdID	= "PRODID:-//MelvoLia//FlipCalendar//EN";
		private const string Version	= "VERSION:";           // バージョン情報
		private const string Calscale	= "CALSCALE:GREGORIAN";         // カレンダー標準：グレゴリオ暦
		private const string Method	    = "METHOD:PUBLISH";         // 取り扱い：発表済みの行事
		private const string X_WR_TM    = "X-WR-TIMEZONE:Asia/Tokyo";         // タイムゾーン

		private const string BeginVEV	= "BEGIN:VEVENT";            // 開始予定
		private const string DTStart	= "DTSTART:";         // 開始日時
		private const string DTEnd		= "DTEND:";            // 終了日時
		private const string DTStamp	= "DTSTAMP:";         // 行事日付
		private const string Uid		= "UID:";               // ユニークID
		private const string Created	= "CREATED:";         // 作成日時
		private const string Descript	= "DESCRIPTION:";      // 詳細
		private const string LastMod	= "LAST-MODIFIED:";         // 修正日時
		private const string Location	= "LOCATION:";         // 場所
		private const string Sequence	= "SEQUENCE:0";         // 更新回数
		private const string Status	    = "STATUS:CONFIRMED";         // 取り扱い：確定済みの行事
		private const string Summary	= "SUMMARY:";            // 概要
		private const string Transp	    = "TRANSP:OPAQUE";         // 取り扱い：空き時間明示ユーザー
		private const string EndVEV		= "END:VEVENT";            // 終了予定
		private const string BeginVAL	= "BEGIN:VALARM";            // 開始アラーム
		private const string EndVAL		= "END:VALARM";            // 終了アラーム

		private const string EndVCL		= "END:VCALENDAR";            // 終了

		#endregion

		/// <summary>
		/// 内部形式（ObservableCollection<IcsConvert.ConvertDlg.MyData>）→iCalファイル　として書き出し
		/// </summary>
		/// <param name="file">出力ファイル名</param>
		/// <param name="vList">プログラム中のデータ</param>
		/// <returns>出力成功</returns>
		public bool Write(string file, ObservableCollection<ConvertDlg.MyData> vList)
        {
			Message = string.Empty;
			try
			{
				// FileMode.Create replaces any existing file.
				using (var fs = File.Open(file, FileMode.Create))
				using (var w = new StreamWriter(fs))
				{
					w.WriteLine(BeginVCL);
					w.WriteLine(ProdID);
					w.WriteLine("VERSION:2.0");
					w.WriteLine(Calscale);
					w.WriteLine(Method);
					w.WriteLine(X_WR_TM);
					// One timestamp is taken for the whole export and used for the DTSTAMP,
					// CREATED and LAST-MODIFIED of every event.
					DateTime start = DateTime.UtcNow;

					foreach (var data in vList)
					{
						if (data.IsSelected)
						{
							w.WriteLine(BeginVEV);
							// ToUniversalTime treats a value of Local or Unspecified kind as local
							// time before converting it.
							w.WriteLine(DTStart + data.rowData.STime.ToUniversalTime().ToString(TimeForm));
							w.WriteLine(DTEnd + data.rowData.ETime.ToUniversalTime().ToString(TimeForm));
							w.WriteLine(DTStamp + start.ToString(TimeForm));
							// A fresh GUID is made for each event on each export, so exporting the
							// same rows twice gives different UIDs.
							w.WriteLine(Uid + GetUID());
							w.WriteLine(Created + start.ToString(TimeForm));
							// Newlines are written as a literal backslash-n, which Read turns back
							// into newlines.
							w.WriteLine(Descript + data.rowData.Description.Replace("\n","\\n"));
							w.WriteLine(LastMod + start.ToString(TimeForm));
							w.WriteLine(Location);
							w.WriteLine(Sequence);
							w.WriteLine(Status);
							w.WriteLine(Summary + data.rowData.Summary);
							w.WriteLine(Transp);
							w.WriteLine(EndVEV);
						}
					}
					w.WriteLine(EndVCL);
				}
			}
			catch (Exception e)
			{
				this.Message = FileIOErr + "\n" + e.Message;
				return (false);
			}
			return(true);
		}

		/// <summary>
		/// FlipCalendarデータ　→　内部形式として読み取る
		/// </summary>
		public bool Parser(MemoData data, List<Data> vList, bool bHosei = false)
		{
			Message = string.Empty;
			vList.Clear();
			// An empty memo returns false and leaves the list cleared.
			if (string.IsNullOrEmpty(data.strMemo)) return false;

			int year, month, day, hour, min;
			char[] seps = { '\r', '\n' };
			string[] spl = { "------\r\n", "------\n" };
			App.getDate(data.nDate, out year, out month, out day);
			// Every time Parser produces falls on the memo's own date. The 8:00 start is only a
			// starting value, replaced whenever a block holds a time.
			var eTime = new DateTime(year, month, day, 8, 0, 0);
			var sTime = eTime;

			// Blocks are separated by "------" lines, and empty blocks are dropped.
			foreach (var block in data.strMemo.Split(spl, StringSplitOptions.RemoveEmptyEntries))
			{
				var sum = string.Empty;
				var desc = string.Empty;
				bool bTime = false;
				foreach (var line in block.Split(seps))
				{
					var sep = line.IndexOf(':');
					// Only the first line with a valid time in a block is read as a time line. A
					// colon at index 0 never counts.
					if (0 < sep && !bTime)
					{
						// Hour field is the one or two characters before the colon: two only when
						// the one two places before the colon is a digit, so "～9:30" gives hr=1.
						var hr = 2 <= sep && char.IsAsciiDigit(line[sep - 2]) ? 2 : 1;
						DateTime time;
						// For "会議10:30", sep is 4 and line[2] is a digit, so hr is 2, the hour is
						// "10", the minute is "30" and the summary becomes "会議". If any of the
						// parses fails, bTime stays false and the line falls through to the
						// summary and description handling below.
						if (sep + 2 < line.Length &&
							int.TryParse(line.Substring(sep - hr, hr), out hour) &&
							int.TryParse(line.Substring(sep + 1, 2), out min) &&
							DateTime.TryParse(string.Format(DTString, year, month, day, hour, min), out time))
						{
							sTime = eTime = time;
							bTime = true;
							if (0 < sep - hr && sum.Length == 0) sum = line.Substring(0, sep - hr);
						}
						if (bTime)
						{
							var n = line.IndexOf("～");
							if (0 < n)
							{
								sep = line.IndexOf(':', n + 1);
								if (0 < sep)
								{
									hr = 2 <= sep && char.IsAsciiDigit(line[sep - 2]) ? 2 : 1;
									if (sep + 2 < line.Length &&
										int.TryParse(line.Substring(sep - hr, hr), out hour) &&
										int.TryParse(line.Substring(sep + 1, 2), out min) &&
										DateTime.TryParse(string.Format(DTString, year, month, day, hour, min), out time))
									{
										eTime = time;
										if (sep + 2 < line.Length && desc.Length == 0) desc = line.Substring(sep + 3);
										continue;
									}
								}
								// When there is a "～" but no valid end time, the text after "～"
								// becomes the description.
								if (n + 1 < line.Length && desc.Length == 0) desc = line.Substring(n + 1);
								continue;
							}
							// When there is no "～", the text after the two minute digits becomes
							// the description, for example " 会議" from "10:30 会議".
							if (sep + 3 < line.Length && desc.Length == 0) desc = line.Substring(sep + 3);
							continue;
						}
					}
					// Lines that are not time lines fill the summary first, then the description,
					// and any further lines are appended to the description with newlines.
					if (sum.Length == 0)
                    {
						sum = line;
					}
					else if (desc.Length == 0)
					{
						desc = line;
					}
					else
					{
						desc += "\n" + line;
					}

				}
				// With bHosei set, a missing or reversed end time becomes start plus one hour. For
				// example, "9:30" alone gives 9:30–10:30.
				if (bHosei && eTime <= sTime) eTime = sTime.Add(new TimeSpan(1,0,0));

				if (bTime)
				{ 
					vList.Add(new Data(sTime, eTime, sum, desc));
				}
				else
				{
					// A block with no time becomes a whole-day entry, and Message records that at
					// least one such block was converted.
					var sDate = new DateTime(sTime.Year, sTime.Month, sTime.Day);
					vList.Add(new Data(sDate, sDate.AddDays(1), sum, desc));
					Message = TimeEmpty;
				}
				sTime = eTime;
			}
			return 0 < vList.Count;
		}

		/// <summary>
		/// データ文字列切り出し
		/// </summary>
		private string Split(string str)
		{
			// Returns everything after the first colon, so any colons inside a SUMMARY or
			// DESCRIPTION value are kept. A line with no colon gives an empty string.
			var n = str.IndexOf(':');
			if (0 > n) return (string.Empty);
			return(str.Substring(n + 1));
		}

		/// <summary>
		/// 日時データ切り出し
		/// </summary>
		private bool DateParse(string str, out DateTime tm)
		{
			// Only the exact TimeForm layout is accepted, parsed with invariant culture. Any other
			// layout returns false, and the caller keeps its fallback time.
			return(DateTime.TryParseExact(str, TimeForm, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tm));
		}

		/// <summary>
		/// ユニーク32文字のコードを作成
		/// </summary>
		private string GetUID() { return (Guid.NewGuid().ToString("N")); }
	}
}
