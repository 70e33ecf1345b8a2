using System;
using System.Windows.Media;
using System.Xml;
using static ControlLibrary.Libs;

namespace FlipCalendar
{
	/// <summary>
	/// 曜日記念日情報
	/// </summary>
	public class WeekData
	{
		/// <summary>
		/// data/10 で、記念日分類
		/// </summary>
		public byte bKubun { get; set; }
		/// <summary>
		/// data%10 で、曜日
		/// </summary>
		public byte bWeek { get; set; }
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
		public WeekData()
		{
			Initialize();
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="data"></param>
		public WeekData(WeekData data)
		{
			if (this == data)
				return;

			CopyFrom(data);
		}

		/// <summary>
		/// コピー
		/// </summary>
		/// <param name="data"></param>
		public void CopyFrom(WeekData data)
		{
			bKubun = data.bKubun;
			bWeek = data.bWeek;
			strText = data.strText;
			clrLine = data.clrLine;
		}

		/// <summary>
		/// データ初期化
		/// </summary>
		public void Initialize()
		{
			bKubun = 0;
			bWeek = 0;
			// "？" marks an entry that has no text yet.
			strText = "？";
			clrLine = Colors.White;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="reader"></param>
		public WeekData(XmlReader reader)
		{
			Initialize();

			// This packs the category and weekday as category*10 + weekday. For example, 23 gives
			// category 2, weekday 3. Parse throws if the attribute is missing.
			UInt16 data = UInt16.Parse(reader.GetAttribute("Data"));
			bKubun = (byte)(data / 10);
			bWeek = (byte)(data % 10);

			while (reader.Read())
			{
				// Reading stops at this entry's closing Week tag so the caller can continue with
				// the next element.
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Week"))
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "Event":
							strText = reader.ReadString();
							break;
						case "LineColor":
							clrLine = CheckValue(reader.ReadString(), Colors.White);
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
			writer.WriteStartElement("Week");

			// The value round-trips only while bWeek stays below 10; larger values spill into the
			// category on reload.
			UInt16 data = (UInt16)(bKubun * 10 + bWeek);
			writer.WriteAttributeString("Data", data.ToString());

			writer.WriteElementString("Event", strText);
			writer.WriteElementString("LineColor", clrLine.ToString());

			writer.WriteEndElement();
		}
	}
}
