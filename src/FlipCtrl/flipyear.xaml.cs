/*
 * Shows the selected year on two flip tiles: Flip1 holds the hundreds and above and Flip2 the last
 * two digits, e.g. 2024 as "20" and "24", 905 as "9" and "05". Update loads that year's holidays
 * synchronously, then puts a Western-year tooltip on Flip2 and a Japanese era tooltip on Flip1.
 * SpeekYear later reads those tooltip strings aloud.
 */
namespace FlipCtrl
{
	using System;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using ControlLibrary;
	using FlipCalendar;

	public partial class FlipYear : System.Windows.Controls.UserControl
	{
		public FlipYear()
		{
			InitializeComponent();
			Flip1.Text1 = Flip1.Text2 = string.Empty;
			Flip2.Text1 = Flip2.Text2 = string.Empty;
		}

		/// <summary>
		/// Static so other controls can read the current year; only this class sets it.
		/// </summary>
		public static int s_Year { get; private set; } = 0; // 現在の表示年
		
		//----------------------------------------
		
		// 今日
		public void Today()
		{
			// Moves to the current year; nothing happens if it is already shown.
			Update(s_Year, System.DateTime.Now.Year);
		}
		
		// 日付更新
		public void Update(int befor, int after)
		{
			// An unchanged year skips the holiday request and the redraw.
			if(befor == after) {
				return;
			}
			s_Year = after;

			// 祝日
			// Runs the request on a pool thread and blocks until the holidays for the new year are
			// loaded, so later tile updates see them.
			Task.Run(async () => {
				await Anniversary.Request(s_Year);
			}).Wait();

			ToolTip tip = new ToolTip
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				Content = string.Format("西暦{0}年", after)
			};

			// 和暦
			WarekiTip(FlipMonth.s_nMonth);

			// Tooltip
			Flip2.ToolTip = tip;

			var y  = after/100;
			var yy = after%100;

			Flip1.Flip(string.Format("{0}", y ), "");
			Flip2.Flip(string.Format("{0:00}", yy), "");
		}

		// 和暦更新
		public void WarekiTip(int nMonth)
		{
			// 旧tooltip
			var tip = Flip1.ToolTip as ToolTip;
			// The previous era text lets an unchanged era skip rebuilding the tooltip; a failed
			// lookup removes the tooltip and an empty era string leaves none.
			string old = (null!=tip) ? (string)tip.Content : null;

			// 和暦
			string wareki;
			if(WarekiTable.getWareki(s_Year, nMonth, out wareki)) {
				if(wareki==old) {
					return;
				}
				// Tooltip
				ToolTip tip2 = new ToolTip
				{
					Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
					Content = wareki
				};
				Flip1.ToolTip = (0<wareki.Length) ? tip2 : null;
				return;
			}
			Flip1.ToolTip = null;
		}

		/// <summary>
		/// Together with Down, keeps the year within 1..9999, one step at a time.
		/// </summary>
		public void Up()
		{
			// 最大値
			if(9999 == s_Year) {
				return;
			}

			Update(s_Year, s_Year+1);
		}

		public void Down()
		{
			// 最小値
			if(1 == s_Year) {
				return;
			}

			Update(s_Year, s_Year-1);
		}


		//----------------------------------------

		// 境界枠
		public void BoundType()
		{
			Flip1.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);
			Flip2.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);

			// Redraws both digit tiles after the boundary style changes.
			var y  = s_Year/100;
			var yy = s_Year%100;

			Flip1.Flip(string.Format("{0}", y ), "");
			Flip2.Flip(string.Format("{0:00}", yy), "");
		}


		//----------------------------------------

		// フォント
		public void SetFont()
		{
			Flip1.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
			Flip2.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
		}


		//----------------------------------------

		// 強調色
		public void SetColor(System.Windows.Media.Color text, System.Windows.Media.Color back, System.Windows.Media.Color waku)
		{
			Flip1.SetColor(text, back, waku);
			Flip2.SetColor(text, back, waku);
		}

		//================================================================================
		// UIイベント
		//--------------------------------------------------------------------------------

		// 年
		public event EventTalkingHandler EventTalking;

		private void Year_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Flip1 speaks its era tooltip (mode 0); any other sender speaks Flip2's Western-year
			// tooltip.
			SpeekYear((sender == Flip1) ? 0 : 1);
		}

		// 年トーキング
		public void SpeekYear(int mode=0)
		{
			// Needs talking enabled, a listener and a string tooltip on the chosen tile. The first
			// zodiac sign found in parentheses becomes a space, its reading plus "どし" is appended,
			// and "です" closes the sentence.
			if(false==App.VTalk.Talk || null==EventTalking) {
				return;
			}

			// 年
			Flipper flip = (0==mode) ? Flip1 : Flip2;
			if(null==flip) {
				return;
			}

			// tooltip
			var tip = flip.ToolTip as ToolTip;
			if(null==tip) {
				return;
			}

			string str = tip.Content as string;
			if(null==str) {
				return;
			}

			int i = 0;
			foreach(string eto in WarekiTable.s_vZodiac) {
				string eto2 = "("+eto+")";
				// The zodiac in parentheses is replaced by its spoken reading; s_vZodiacYomi must stay in
				// the same order as WarekiTable.s_vZodiac. A match at index 0 is ignored.
				if(0 < str.IndexOf(eto2)) {
					str = str.Replace(eto2, " ") + s_vZodiacYomi[i] + "どし";
					break;
				}
				i++;
			}

			EventTalking(this, new TalkingArgs(str + "です"));
		}

	    // 年表示
	    static private string[] s_vZodiacYomi = new string[12] 
		{
		    "ねずみ", "うし"  , "とら"    , "うさぎ", "たつ"      , "へび"    ,
		    "うま"  , "ひつじ", "さる"    , "とり"  , "いぬ"      , "いのしし"
	    };
	}
}
