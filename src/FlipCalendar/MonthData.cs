using System;
using System.Windows.Media;
using System.Xml;
using static ControlLibrary.Libs;

namespace FlipCalendar
{
	/// <summary>
	/// 月間記念日情報
	/// </summary>
	public class MonthData
	{
		/// <summary>
		/// data/100 で、月
		/// </summary>
		public byte bMonth { get; set; }
		/// <summary>
		/// data%100 で、日
		/// </summary>
		public byte bDay { get; set; }
		/// <summary>
		/// テキスト
		/// </summary>
		public string strText { get; set; }
		/// <summary>
		/// 下線色
		/// </summary>
		public Color clrLine { get; set; }

		/// <summary>
		/// 色名を返す
		/// </summary>
		public string strName
		{
			get
			{
				// Matching is by exact colour code. An unlisted colour falls back to its hex
				// string.
				var colorData = App.vColors2.Find(n => n.Code == clrLine);
				if (colorData == null)
					return (clrLine.ToString());
				else
					return (colorData.Name);
			}
		}

		/// <summary>
		/// スロット数を返す
		/// </summary>
		public static int gridType
		{
			get { return 3; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MonthData()
		{
			Initialize();
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="data"></param>
		public MonthData(MonthData data)
		{
			if (this == data)
				return;

			CopyFrom(data);
		}

		/// <summary>
		/// コピー
		/// </summary>
		/// <param name="data"></param>
		public void CopyFrom(MonthData data)
		{
			bMonth = data.bMonth;
			bDay = data.bDay;
			strText = data.strText;
			clrLine = data.clrLine;
		}

		/// <summary>
		/// データ初期化
		/// </summary>
		public void Initialize()
		{
			bMonth = 0;
			bDay = 0;
			strText = "？";
			// LightBlue is also the fallback for an unreadable LineColor on load.
			clrLine = Colors.LightBlue;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="reader"></param>
		public MonthData(XmlReader reader)
		{
			Initialize();

			// This packs month*100 + day. For example, 1231 gives month 12, day 31. Parse throws
			// if the attribute is missing.
			UInt16 data = UInt16.Parse(reader.GetAttribute("Data"));
			bMonth = (byte)(data / 100);
			bDay = (byte)(data % 100);

			while (reader.Read())
			{
				// Reading stops at this entry's closing Month tag so the caller can continue with
				// the next element.
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Month"))
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "Event":
							strText = reader.ReadString();
							break;
						case "LineColor":
							clrLine = CheckValue(reader.ReadString(), Colors.LightBlue);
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
			writer.WriteStartElement("Month");

			// The value round-trips only while bDay stays below 100. Month 12, day 31 is saved as
			// 1231.
			UInt16 data = (UInt16)(bMonth * 100 + bDay);
			writer.WriteAttributeString("Data", data.ToString());

			writer.WriteElementString("Event", strText);
			writer.WriteElementString("LineColor", clrLine.ToString());

			writer.WriteEndElement();
		}
	}
}
