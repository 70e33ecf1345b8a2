/*
 * Holds one calendar day's memo: the text, display colors, names and colors for weekday and
 * monthly anniversaries, and an anniversary flag. The three tip colors are not stored on the
 * object itself but forwarded to a private TipData, so tip resets follow that class's rules.
 * Instances come from the default constructor, a copy, or an XmlReader positioned on a "Data"
 * element. SaveData writes the same element names that the XmlReader constructor reads, though
 * strWeek, strMonth, cWeek and cMonth are written by neither.
 */
using System;
using System.Windows.Media;
using System.Xml;
using static ControlLibrary.Libs;

namespace FlipCalendar
{
	/// <summary>
	/// メモ情報
	/// </summary>
	public class MemoData
	{
		/// <summary>
		/// 日付
		/// </summary>
		public UInt32 nDate { get; set; }
		/// <summary>
		/// メモ
		/// </summary>
		public string strMemo { get; set; }
		/// <summary>
		/// 曜日記念日名
		/// </summary>
		public string strWeek { get; set; }
		/// <summary>
		/// 月間記念日名
		/// </summary>
		public string strMonth { get; set; }

		/// <summary>
		/// 文字色
		/// </summary>
		public Color cText { get; set; }
		/// <summary>
		/// 背景色
		/// </summary>
		public Color cBack { get; set; }
		/// <summary>
		/// 枠線色
		/// </summary>
		public Color cWaku { get; set; }
		/// <summary>
		/// 注釈枠データ
		/// </summary>
		private TipData tipData = new TipData();
		/// <summary>
		/// 曜日記念日色
		/// </summary>
		public Color cWeek { get; set; }
		/// <summary>
		/// 月間記念日色
		/// </summary>
		public Color cMonth { get; set; }
		/// <summary>
		/// 記念日フラグ
		/// </summary>
		public bool bAnniversary { get; set; }

		/// <summary>
		/// 注釈枠文字色
		/// </summary>
		public Color cTextTip { get { return tipData.cTextTip; } set { tipData.cTextTip = value; } }
		/// <summary>
		/// 注釈枠背景色
		/// </summary>
		public Color cBackTip { get { return tipData.cBackTip; } set { tipData.cBackTip = value; } }
		/// <summary>
		/// 注釈枠ヘッダー色
		/// </summary>
		public Color cHeadTip { get { return tipData.cHeadTip; } set { tipData.cHeadTip = value; } }

		/// <summary>
		/// 注釈枠をリセット
		/// </summary>
		public void ResetTipColor()
		{
			tipData.ResetTipColor();
		}

		/// <summary>
		/// 注釈枠色がリセット状態ならTrue
		/// </summary>
		/// <returns></returns>
		public bool IsResetTipColor()
		{
			return tipData.IsResetTipColor();
		}

		/// <summary>
		/// 指定月日が記念日ならTrue
		/// </summary>
		/// <param name="month"></param>
		/// <param name="day"></param>
		/// <returns></returns>
		public bool IsAnniversary(int month, int day)
		{
			// Subtracting nDate / 10000 * 10000 keeps the last four digits of nDate. For example,
			// nDate 70315 leaves 315, which matches month 3, day 15 (3 * 100 + 15); the result is
			// false whenever bAnniversary is false.
			return (bAnniversary) && ((nDate - (nDate / 10000 * 10000)) == (month * 100 + day));
		}

		/// <summary>
		/// スロット数を返す
		/// </summary>
		public static int gridType
		{
			// A constant 3, the same value the weekday and monthly anniversary classes return.
			get { return 3; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MemoData()
		{
			Initialize();
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		public MemoData(MemoData data)
		{
			if (this == data)
				return;

			// CopyFrom assigns every public property; tipData already exists from its field
			// initializer, so the tip setters have a target.
			CopyFrom(data);
		}

		/// <summary>
		/// コピー
		/// </summary>
		/// <param name="data"></param>
		public void CopyFrom(MemoData data)
		{
			nDate = data.nDate;
			strMemo = data.strMemo;
			strWeek = data.strWeek;
			strMonth = data.strMonth;
			cText = data.cText;
			cBack = data.cBack;
			cWaku = data.cWaku;
			// The tip colors go through the forwarding properties and land in this object's own
			// TipData.
			cHeadTip = data.cHeadTip;
			cTextTip = data.cTextTip;
			cBackTip = data.cBackTip;
			cWeek = data.cWeek;
			cMonth = data.cMonth;
			bAnniversary = data.bAnniversary;
		}

		/// <summary>
		/// コピー
		/// </summary>
		/// <param name="data"></param>
		public void CopyColor(MemoData data)
		{
			// Copies only the colors, leaving the date, texts and anniversary flag unchanged.
			cText = data.cText;
			cBack = data.cBack;
			cWaku = data.cWaku;
			cHeadTip = data.cHeadTip;
			cTextTip = data.cTextTip;
			cBackTip = data.cBackTip;
			cWeek = data.cWeek;
			cMonth = data.cMonth;
		}

		/// <summary>
		/// データ初期化
		/// </summary>
		public void Initialize()
		{
			nDate = 0;
			strMemo = string.Empty;
			strWeek = string.Empty;
			strMonth = string.Empty;
			bAnniversary = false;
			// ResetPalColor sets the five palette colors to all-zero ARGB; ResetTipColor takes the
			// tip colors from the application settings.
			ResetPalColor();
			ResetTipColor();
		}

		/// <summary>
		/// 標準ブラシ色にする
		/// </summary>
		public void ResetPalColor()
		{
			Color colorDefault = Color.FromArgb(0, 0, 0, 0);
			cText = cBack = cWaku = cWeek = cMonth = colorDefault;
		}

		/// <summary>
		/// 標準ブラシ色の時はTrue
		/// </summary>
		/// <returns></returns>
		public bool IsResetPalColor()
		{
			Color colorDefault = Color.FromArgb(0, 0, 0, 0);
			// Only cText, cBack and cWaku are compared; cWeek and cMonth do not affect the result.
			return (colorDefault == cText)
				&& (colorDefault == cBack)
				&& (colorDefault == cWaku);
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="reader"></param>
		public MemoData(XmlReader reader)
		{
			// Initialize runs first, so any child element that is absent from the XML keeps its
			// default value.
			Initialize();

			// UInt32.Parse throws if the Date attribute is missing or not numeric.
			nDate = UInt32.Parse(reader.GetAttribute("Date"));

			while (reader.Read())
			{
				// Reading stops at the closing Data tag, which leaves the reader there for the
				// caller; any unrecognized child element is skipped.
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Data"))
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "Memo":
							strMemo = reader.ReadString();
							break;
						case "cText":
							cText = CheckValue(reader.ReadString(), Color.FromArgb(0, 0, 0, 0));
							break;
						case "cBack":
							cBack = CheckValue(reader.ReadString(), Color.FromArgb(0, 0, 0, 0));
							break;
						case "cWaku":
							cWaku = CheckValue(reader.ReadString(), Color.FromArgb(0, 0, 0, 0));
							break;
						case "cTextTip":
							cTextTip = CheckValue(reader.ReadString(), Colors.White);
							break;
						case "cBackTip":
							cBackTip = CheckValue(reader.ReadString(), Colors.DodgerBlue);
							break;
						case "cHeadTip":
							cHeadTip = CheckValue(reader.ReadString(), Colors.Yellow);
							break;
						case "Anniversary":
							bool b;
							// Text that is not a valid boolean gives false.
							bAnniversary = bool.TryParse(reader.ReadString(), out b) ? b : false;
							break;
					}
				}
			}
		}

		/// <summary>
		/// データのセーブ
		/// </summary>
		/// <param name="writer"></param>
		public void SaveData(XmlWriter writer)
		{
			writer.WriteStartElement("Data");

			writer.WriteAttributeString("Date", nDate.ToString());

			writer.WriteElementString("Memo", strMemo);
			// Color.ToString gives the #AARRGGBB text that the reader passes to CheckValue.
			writer.WriteElementString("cText", cText.ToString());
			writer.WriteElementString("cBack", cBack.ToString());
			writer.WriteElementString("cWaku", cWaku.ToString());
			writer.WriteElementString("cTextTip", cTextTip.ToString());
			writer.WriteElementString("cBackTip", cBackTip.ToString());
			writer.WriteElementString("cHeadTip", cHeadTip.ToString());
			// bool.ToString writes True or False, which bool.TryParse reads back.
			writer.WriteElementString("Anniversary", bAnniversary.ToString());

			writer.WriteEndElement();
		}
	}
}
