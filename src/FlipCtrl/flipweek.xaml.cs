/*
 * Drives one calendar week row of seven Flipper tiles. Update gives each tile a day number,
 * spilling into the previous or next month at the edges. Flip then stores the packed date, builds
 * a DayInfo from holiday, weekday, rokuyou, solar term, distance from today and memo colours, sets
 * the tooltip and flips the tile. Weather() overlays forecast images on tiles inside the
 * fourteen-day forecast window, and those tiles answer clicks with the weather instead of the memo
 * dialog. Message() borrows the tiles to spell out text and sets the static s_bMessage flag, which
 * blocks clicks, talking and weather until the next Update.
 */
namespace FlipCtrl
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Documents;
	using System.Windows.Media.Animation;
	using FlipCalendar;

	public partial class FlipWeek : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Fills m_vWeek in Flip1..Flip7 order so an array index equals the tile's WeekIndex, then
		/// blanks both texts until Update supplies dates.
		/// </summary>
		public FlipWeek()
		{
			this.InitializeComponent();

			m_vWeek[0] = Flip1;
			m_vWeek[1] = Flip2;
			m_vWeek[2] = Flip3;
			m_vWeek[3] = Flip4;
			m_vWeek[4] = Flip5;
			m_vWeek[5] = Flip6;
			m_vWeek[6] = Flip7;

			foreach(Flipper flip in m_vWeek) {
				flip.Text1 = flip.Text2 = string.Empty;
			}
		}

		/// <summary>
		/// Maps a tile back to its position by its XAML name; any sender that is not one of the
		/// seven tiles gives -1, which the click handlers treat as a reason to do nothing.
		/// </summary>
		private int WeekIndex(Flipper flip)
		{
			if("Flip1"==flip.Name) { return 0; }
			if("Flip2"==flip.Name) { return 1; }
			if("Flip3"==flip.Name) { return 2; }
			if("Flip4"==flip.Name) { return 3; }
			if("Flip5"==flip.Name) { return 4; }
			if("Flip6"==flip.Name) { return 5; }
			if("Flip7"==flip.Name) { return 6; }
			return -1;
		}

		/// <summary>
		/// Adds one staggered slide-in per tile to sb; begin counts steps of 50 ms, so begin=2
		/// starts Flip1 at 100 ms and Flip2 at 150 ms. In horizontal mode each tile starts 110 px
		/// further left than its right neighbour (Flip1 at 660, Flip7 at 0); in vertical mode all
		/// start at (-550, -100).
		/// </summary>
		public void Animation(Storyboard sb, int begin, int duration)
		{
			int top = 0;

			if(App.SubWinType) { // 横
				foreach(Flipper flip in m_vWeek) {
					switch(flip.Name) {
						case "Flip1" : Animation(sb, flip, 50 * begin++, duration, 660, top); break;
						case "Flip2" : Animation(sb, flip, 50 * begin++, duration, 550, top); break;
						case "Flip3" : Animation(sb, flip, 50 * begin++, duration, 440, top); break;
						case "Flip4" : Animation(sb, flip, 50 * begin++, duration, 330, top); break;
						case "Flip5" : Animation(sb, flip, 50 * begin++, duration, 220, top); break;
						case "Flip6" : Animation(sb, flip, 50 * begin++, duration, 110, top); break;
						case "Flip7" : Animation(sb, flip, 50 * begin++, duration,   0, top); break;
					}
				}
				return;
			}

			// 縦
			foreach(Flipper flip in m_vWeek) {
				Animation(sb, flip, 50 * begin++, duration, -550, -100);
			}
		}

		/// <summary>
		/// Animates Margin from (left, top) to zero; FillBehavior.Stop drops the animated value
		/// when it ends, so the tile falls back to its own Margin instead of being held by the
		/// storyboard.
		/// </summary>
		private void Animation(Storyboard sb, Flipper flip, int begin, int duration, int left = -550, int top = -100)
		{
			ThicknessAnimation anim = new ThicknessAnimation
			{
				From             = new Thickness(left, top, 0, 0),
				To               = new Thickness(0),
				AccelerationRatio = 0.2,
				DecelerationRatio = 0.8,
				BeginTime        = TimeSpan.FromMilliseconds(begin),
				Duration         = new Duration(TimeSpan.FromMilliseconds(duration)),
				FillBehavior     = FillBehavior.Stop
			};

			Storyboard.SetTarget(anim, flip);
			Storyboard.SetTargetProperty(anim, new PropertyPath(Control.MarginProperty));

			sb.Children.Add(anim);
		}

		// 祝日
		public static bool isHoliday(int year, int month, int day, ref string name)
		{
			// Uses the first holiday-table entry with this exact year, month and day. Its name is
			// written to name even when the entry is not a holiday, and its bHoliday flag is the
			// result; no match leaves name untouched and returns false.
			foreach(DayType info in Anniversary.s_vHolidays) {
				if(year!=info.nYear || month!=info.nMonth || day!=info.nDay) {
					continue;
				}
				// 休日名称
				name = info.Name;
				return info.bHoliday;
			}
			return false;
		}

		// 日付情報取得
		private void GetDayInfo(int i, out DayInfo info)
		{
			// Reads m_vDays[i], so Flip must store the date before calling this. Starts from the
			// default colours and the weekday label at (StartWeek + i) modulo the label count.
			info = new DayInfo();
			info.text = s_nTextColor;
			info.back = s_nBackColor;
			info.waku = s_nOutline;
			info.name = App.Weeks[(App.StartWeek + i) % App.Weeks.Length];

			// 日付
			int nYear; int nMonth; int nDay;
			App.getDate(m_vDays[i], out nYear, out nMonth, out nDay);

			// 祝日
			if(isHoliday(nYear, nMonth, nDay, ref info.name)) {
				// A holiday wins over the Sunday/Saturday colours; its name has already replaced
				// the weekday label through the ref argument.
				info.text = s_nHoliday;
			}
			else
			// 曜日
			if(0 == (App.StartWeek+i)%7) {
				// Weekday 0 gets the Sunday colour and 6 the Saturday colour; e.g. StartWeek 1
				// makes tile 5 weekday 6.
				info.text = s_nSunday;
			}
			else
			if(6 == (App.StartWeek+i)%7) {
				info.text = s_nSaturday;
			}

			// 六曜 二十四節気
			info.rokuyou = App.Roku24.get(nYear, nMonth, nDay, out info.sekki);
			// Appends the rokuyou in parentheses and, when Roku24 returns a non-empty solar term
			// for the date, that term after a space.
			info.name += " (" + info.rokuyou + ")";
			if(0<info.sekki.Length) {
				info.name += " " + info.sekki;
			}

			// 当日
			if(m_vDays[i] == App.getToday()) {
				info.back = s_nToday;
			}
			else { // 何日前／何日後
				// Both values are midnight dates, so TotalDays is whole: a date three days back
				// gives -3, shown negated as 3日前, and #,0 groups thousands.
				var today = DateTime.Today;
				var date = new DateTime(nYear, nMonth, nDay);
				var days = (date - today).TotalDays;
				if(days < 0) {
					info.name += string.Format("\n{0:#,0}日前", -days);
				}
				else {
					info.name += string.Format("\n{0:#,0}日後", days);
				}
			}

			// 今月以外
			if(nMonth != s_nMonth) {
				// Days outside the displayed month are greyed, text and rokuyou marker alike,
				// overriding any holiday or weekend colour set above.
				info.text = s_nOthersday;
				info.roku = s_nOthersday;
			}
			else // ◆
			switch(info.rokuyou) {
				// Inside the month the marker colour is chosen per rokuyou name; any other string
				// leaves info.roku at its default.
				case "大安" : info.roku = s_nRokuy1; break;
				case "赤口" : info.roku = s_nRokuy2; break;
				case "先勝" : info.roku = s_nRokuy3; break;
				case "友引" : info.roku = s_nRokuy4; break;
				case "先負" : info.roku = s_nRokuy5; break;
				case "仏滅" : info.roku = s_nRokuy6; break;
			}
		}

		// 日付更新
		public void Flip(int i, int v, bool b=false)
		{
			// Day v is taken in the displayed month unless b marks a leading day of the previous
			// month, with January wrapping to December of the year before.
			int nYear  = s_nYear;
			int nMonth = s_nMonth;

			if(b) {
				nYear  = (1==s_nMonth) ? s_nYear-1 : s_nYear;
				nMonth = (1==s_nMonth) ? 12        : s_nMonth-1;
			}

			// 日付設定
			m_vDays[i] = App.setDate(nYear, nMonth, v);

			// A day past m_nMax rolls into the next month: with m_nMax 30, v 33 becomes day 3 of
			// the following month (December wraps to January), and b marks it as outside the
			// month.
			if(m_nMax<v) {
				v -= m_nMax;
				b = true;

				nYear  = (12==s_nMonth) ? s_nYear+1 : s_nYear;
				nMonth = (12==s_nMonth) ? 1         : s_nMonth+1;

				// 日付設定
				m_vDays[i] = App.setDate(nYear, nMonth, v);
			}

			// Bit i of m_nDays records that tile i lies in the displayed month; Update clears the
			// mask before refilling.
			if(false==b) {
				m_nDays |= (1 << i);
			}

			// メモ取得
			MemoData data = new MemoData();
			App.GetMemoData(m_vDays[i], data, i);

			// 表示情報
			DayInfo info;
			GetDayInfo(i, out info);

			// tooltip 色
			var zero = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
			// A memo colour replaces the computed one only when it differs from fully transparent
			// black, the value treated as unset here.
			if(zero!=data.cText) { info.text = data.cText; }
			if(zero!=data.cBack) { info.back = data.cBack; }
			if(zero!=data.cWaku) { info.waku = data.cWaku; }

			// フリッパーにtooltip設定
			setToolTip(i, data, info.name);

			// 表示有無
			bool disp = (0 != (m_nDays & (1 << i))) || FlipCalendar.Properties.Settings.Default.OverDays;

			// disp lets out-of-month tiles show only when the OverDays setting is on. The label
			// uses v after roll-over, so 33 shows as 3.
			info.day  = v.ToString();
			info.week = data.cWeek;
			info.month = data.cMonth;
			info.mark = s_nMemoMark;

			Display(m_vWeek[i], info, disp);
		}

		// 天気予報日取得
		private int GetWeatherDay(int i)
		{
			// Returns tile i's offset from the first forecast day when its date lies in [first,
			// first + 14 days), else -1; e.g. first day the 10th, tile the 12th gives 2, the 24th
			// gives -1. Hidden weather or no local forecast also gives -1.
			if(!App.Weather.Disp || null==App.Weather.Local) {
				return -1;
			}
			// 対象日
			var target = App.getDateTime(m_vDays[i]);
			var date = App.Weather.Local.vDays[0].date.Date;
			if(date<=target && target<date.AddDays(7+7)) {
				return (target-date).Days;
			}
			return -1;
		}

		private WEATHER1DAY GetWeather(int i)
		{
			// 天気予報
			int w = GetWeatherDay(i);
			if(w < 0) {
				return null;
			}
			return App.Weather.GetWeather1Day(w);
		}

		// 天気
		public void Weather()
		{
			// In message mode the tiles hold text, so no weather is drawn.
			if(s_bMessage) {
				return;
			}

			int i=0;
			foreach(var flip in m_vWeek) {
				// Every overlay is cleared first so days that left the window lose their image.
				// Only tiles with a non-empty forecast get a new image and a weather tooltip that
				// replaces the memo tooltip.
				flip.WeatherOff();
				var weather = GetWeather(i);
				if(weather!=null && !string.IsNullOrEmpty(weather.forecast)) {
					flip.WeatherImage(weather.imageUrl);

					ToolTip tip = new ToolTip
					{
						Placement = System.Windows.Controls.Primitives.PlacementMode.Center
					};

					StackPanel stack = new StackPanel
					{
						Orientation = System.Windows.Controls.Orientation.Vertical,
					};

					TextBlock block = new TextBlock(new Run(weather.descri))
					{
						Foreground = new System.Windows.Media.SolidColorBrush(s_nTextColor)
					};
					stack.Children.Add(block);

					ControlLibrary.MsgBox.SetCornerTip(tip, stack, s_nBackColor);
					m_vWeek[i].ToolTip = tip;
				}
				i++;
			}
		}


		//----------------------------------------

		// ダンプ
		public void Dump()
		{
			// 日付メモ取得
			MemoData data = new MemoData();

			// Queries memo data for each of the seven dates with its tile index, reusing one
			// MemoData; any effect lies in App.GetMemoData.
			for(int i=0; i<7; i++) {
				App.GetMemoData(m_vDays[i], data, i);
			}
		}


		//----------------------------------------

		// ロールスクリーン表示
		public void Display(Flipper flip, DayInfo info, bool disp)
		{
			// s_nDelay is static and post-incremented, so each successive flip across all week
			// rows gets the next delay value, giving a cascade.
			flip.Display(disp);

			if(disp) {
				flip.Flip(info, s_nDelay++);
			}
		}


		//----------------------------------------

		// 六曜 表示／非表示
		public void ChangeDisplay(bool roku)
		{
			// Each Flipper receives the inverted flag with a constant 1; Message calls this with
			// false before using the tiles for text.
			foreach(Flipper flip in m_vWeek) flip.ChangeDisplay(!roku, 1);
		}


		//----------------------------------------

		// 境界枠
		public void BoundType()
		{
			foreach(Flipper flip in m_vWeek) flip.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);
		}


		//----------------------------------------

		// フォント
		public void SetFont()
		{
			foreach(Flipper flip in m_vWeek) flip.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
		}


		//------------------------------------------------------------

		// 日付更新
		public void Update(int s, int i = 0, int nMax = 30)
		{
			// Leaves message mode and restores the boundary and rokuyou display that Message
			// switched off.
			s_bMessage = false;

			BoundType();
			ChangeDisplay(FlipCalendar.Properties.Settings.Default.Rokuyou);

			// 月の最大日: 29,30,31
			m_nMax = nMax;

			// 日付設定
			m_nDays = 0;
			// A negative i fills all seven tiles with consecutive days from s.
			if(i < 0) {
				for(int j=0; j<7; j++) {
					Flip(j, s++);
				}
				return;
			}
			// Otherwise the first i tiles take the days just before the month: with i=3 and m_nMax
			// 31 they get 29, 30, 31 marked as previous month, and tiles 3..6 count up from s,
			// rolling over inside Flip.
			for(int j=0; j<i; j++) {
				Flip(j, m_nMax-(i-j-1), true);
			}
			for(int j=i; j<7; j++) {
				Flip(j, s++);
			}
		}


		//----------------------------------------

		// メッセージ表示
		public void Message(string msg, bool guide)
		{
			// Shows one character of msg per tile; a position past the end or a character that
			// trims to empty hides its tile, so "HI" lights tiles 0 and 1 only. guide switches to
			// gold on black; marks, tooltips, weather and boundary are cleared.
			ChangeDisplay(false);

			DayInfo info = new DayInfo();

			s_bMessage = true;
			info.text = (guide) ? System.Windows.Media.Colors.Gold  : s_nTextColor;
			info.back = (guide) ? System.Windows.Media.Colors.Black : s_nBackColor;
			info.waku = s_nOutline;

			for(int i=0; i<7; i++) {
				m_vWeek[i].WeatherOff();
				m_vWeek[i].BoundType(false);
				info.day = (i<msg.Length) ? msg.Substring(i, 1).TrimEnd() : string.Empty;
				var b = (0<info.day.Length);
				Display(m_vWeek[i], info, b);
				m_vWeek[i].Memo = false;
				m_vWeek[i].Week = false;
				m_vWeek[i].Month = false;
				m_vWeek[i].ToolTip = null;
			}
		}

		//================================================================================
		// UIイベント
		//--------------------------------------------------------------------------------

		// マークメニュー
		private void memo_markClick(object sender, EventArgs e)
		{
			MarkClick(sender);
		}

		// 右クリック
		private void flip_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			MarkClick(sender);
		}

		// マーク設定
		private void MarkClick(object sender)
		{
			// Ignored in message mode or when the sender is not one of the tiles.
			if(s_bMessage) {
				return;
			}

			var flip = sender as Flipper;
			if(null == flip) {
				return;
			}

			int i = WeekIndex(flip);
			if(i < 0) {
				return;
			}

			// 天気予報
			int w = GetWeatherDay(i);
			// A day inside the forecast window opens the weather detail for that offset, only when
			// a forecast exists and no accuracy text is set; either way the memo dialog is
			// skipped.
			if(0<=w) {
				var weather = App.Weather.Local.vDays[w];
				if(!string.IsNullOrEmpty(weather.forecast) && string.IsNullOrEmpty(weather.accuracy)) {
					App.Weather6.Create(w);
				}
				return;
			}

			// メモ情報
			var data = new MemoData();
			// A negative search result means no memo exists, so the blank MemoData is stamped with
			// this date before editing.
			if(0 > App.MemoSearch(m_vDays[i], data)) {
				data.nDate = m_vDays[i];
			}

			// 表示情報
			DayInfo info;
			GetDayInfo(i, out info);

			MemoDlg dlg = new MemoDlg
			{
				xTitle     = App.getDate(m_vDays[i]),
				xData      = data,
				xTextColor = info.text,
				xBackColor = info.back,
				xWakuColor = info.waku,
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				Owner = Window.GetWindow(this)
			};

			bool? result = dlg.ShowDialog();
			// Only an explicit false cancels; a null result still saves.
			if (result == false) {
				return;
			}

			App.MemoAdd(dlg.xData);

			// data is the object handed to the dialog as xData. An empty memo resets its tooltip
			// colours; otherwise its set colours override the computed ones.
			if(string.IsNullOrEmpty(data.strMemo)) {
				data.ResetTipColor();
			}
			else {
				// 日付メモ取得
				System.Windows.Media.Color zero = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
				if(zero!=data.cText) { info.text = data.cText; }
				if(zero!=data.cBack) { info.back = data.cBack; }
				if(zero!=data.cWaku) { info.waku = data.cWaku; }
			}

			// Reloads memo data for the date so weekly and monthly mark colours and the tooltip
			// follow the saved state.
			App.GetMemoData(m_vDays[i], data, i);
			info.week = data.cWeek;
			info.month = data.cMonth;
			info.mark = s_nMemoMark;

			flip.SetColor(info);

			// フリッパーにtooltip設定
			setToolTip( i, data, info.name);

			// 日記
			if(data.nDate == App.getToday()) {
				// Listeners are told about an edit only when the memo belongs to today.
				MemoUpdate?.Invoke(this, new MemoEventArgs(data));
			}
		}

		// フリッパーにtooltip設定
		private void setToolTip(int i, MemoData data, string name)
		{
			// 天気予報
			if(0<=GetWeatherDay(i)) {
				// Tiles inside the forecast window are left to Weather().
				return;
			}

			// マーク
			m_vWeek[i].Memo  = (!string.IsNullOrEmpty(data.strMemo ));
			m_vWeek[i].Week  = (!string.IsNullOrEmpty(data.strWeek ));
			m_vWeek[i].Month = (!string.IsNullOrEmpty(data.strMonth));

			// tooltip
			ToolTip tip = new ToolTip
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Center
			};

			if(m_vWeek[i].Memo || m_vWeek[i].Week || m_vWeek[i].Month) {
				memoTip(tip, name, data);
			}
			else {
				tip.Content = name;
			}

			m_vWeek[i].ToolTip = tip;
		}

		// メモtooltip
		public static void memoTip(ToolTip tip, string name, MemoData data)
		{
			// A bold header with the name, then one body joining memo, weekly and monthly notes
			// with "\n------\n" only between non-empty parts; e.g. empty memo, weekly "A", monthly
			// "B" gives "A\n------\nB". The body uses Emoji.Wpf's TextBlock so emoji in notes
			// render.
			StackPanel stack = new StackPanel
			{
				Orientation = System.Windows.Controls.Orientation.Vertical,
			};

			TextBlock block1 = new TextBlock(new Run(name))
			{
				Foreground = new System.Windows.Media.SolidColorBrush(data.cHeadTip),
				FontWeight = System.Windows.FontWeights.Bold
			};
			stack.Children.Add(block1);

			string strMemo = data.strMemo;
			if(!string.IsNullOrEmpty(data.strWeek)) {
				if(!string.IsNullOrEmpty(strMemo)) {
					strMemo += "\n------\n" + data.strWeek;
				}
				else {
					strMemo = data.strWeek;
				}
			}
			if(!string.IsNullOrEmpty(data.strMonth)) {
				if(!string.IsNullOrEmpty(strMemo)) {
					strMemo += "\n------\n" + data.strMonth;
				}
				else {
					strMemo = data.strMonth;
				}
			}

			Emoji.Wpf.TextBlock block2 = new Emoji.Wpf.TextBlock();
			block2.Inlines.Add(new Run(strMemo));
			block2.Foreground = new System.Windows.Media.SolidColorBrush(data.cTextTip);
			stack.Children.Add(block2);

			ControlLibrary.MsgBox.SetCornerTip(tip, stack, data.cBackTip);
		}

		// 曜日
		public event ControlLibrary.EventTalkingHandler EventTalking;

		private void Week_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Speech runs only outside message mode, with talking on and a listener attached, and
			// not while Shift alone is held or MainWindow reports mouse capture.
			if(s_bMessage) {
				return;
			}

			// トーキング
			if(false==App.VTalk.Talk || null==EventTalking) {
				return;
			}

			if(Keyboard.Modifiers==ModifierKeys.Shift || MainWindow.MouseCapture) {
				return;
			}

			Flipper flip = sender as Flipper;
			if(null==flip) {
				return;
			}

			int i = WeekIndex(flip);
			if(i < 0) {
				return;
			}

			// 天気予報
			var weather = GetWeather(i);
			// A forecast day speaks its description, with ℃ replaced by a spoken reading.
			if(weather!=null) {
				EventTalking(this, new ControlLibrary.TalkingArgs(weather.descri.Replace("℃", "ど")));
				return;
			}

			// メモ取得
			MemoData data = new MemoData();
			var find = App.GetMemoData(m_vDays[i], data, i);

			// 祝日
			var name = string.Empty;
			var nDate = App.getDateTime(m_vDays[i]);
			var bHoliday = isHoliday(nDate.Year, nDate.Month, nDate.Day, ref name);

			// Other days speak only if a memo was found or the date is a holiday; the lines are
			// the date as M月d日(ddd), the table name (empty if none), then memo, weekly and monthly
			// text.
			if(false==find && false==bHoliday) {
				return;
			}

			string msg = string.Format("{0:M月d日(ddd)}\n{1}\n{2}\n{3}\n{4}\n", nDate, name, data.strMemo, data.strWeek, data.strMonth);
			EventTalking(this, new ControlLibrary.TalkingArgs(msg));
		}

		// メモ更新
		public event EventMemoHandler MemoUpdate;

		/// <summary>
		/// Bitmask of tiles holding days of the displayed month, bit i for tile i.
		/// </summary>
		private int       m_nDays;
		/// <summary>
		/// Last day of the displayed month as passed to Update; days above it roll into the next
		/// month.
		/// </summary>
		private int       m_nMax  = 30;
		/// <summary>
		/// Packed dates from App.setDate, one per tile, used by every lookup keyed on tile index.
		/// </summary>
		private uint[]    m_vDays = new uint[7];
		private Flipper[] m_vWeek = new Flipper[7];

		/// <summary>
		/// Public static palette, so every week row draws with the same colours.
		/// </summary>
		public static System.Windows.Media.Color s_nOthersday = System.Windows.Media.Colors.Gray;
		public static System.Windows.Media.Color s_nSunday = System.Windows.Media.Colors.Red;
		public static System.Windows.Media.Color s_nSaturday = System.Windows.Media.Colors.Blue;
		public static System.Windows.Media.Color s_nTextColor = System.Windows.Media.Colors.Black;
		public static System.Windows.Media.Color s_nToday = System.Windows.Media.Colors.LightPink;
		public static System.Windows.Media.Color s_nBackColor = System.Windows.Media.Colors.White;
		public static System.Windows.Media.Color s_nHoliday = System.Windows.Media.Colors.Red;
		public static System.Windows.Media.Color s_nMemoMark = System.Windows.Media.Colors.Red;
		public static System.Windows.Media.Color s_nOutline = System.Windows.Media.Colors.Black;

		// 六曜
		public static System.Windows.Media.Color s_nRokuy1 = System.Windows.Media.Colors.Pink;
		public static System.Windows.Media.Color s_nRokuy2 = System.Windows.Media.Colors.Black;
		public static System.Windows.Media.Color s_nRokuy3 = System.Windows.Media.Colors.Black;
		public static System.Windows.Media.Color s_nRokuy4 = System.Windows.Media.Colors.Black;
		public static System.Windows.Media.Color s_nRokuy5 = System.Windows.Media.Colors.Black;
		public static System.Windows.Media.Color s_nRokuy6 = System.Windows.Media.Colors.Gray;
		
		// 現在の表示月
		public static int    s_nYear  = 0;
		/// <summary>
		/// s_nYear and s_nMonth name the displayed month; Flip bases every tile's date on them and
		/// greys days outside s_nMonth.
		/// </summary>
		public static int    s_nMonth = 0;

		/// <summary>
		/// s_nDelay feeds Display's cascading flip delay; s_bMessage is true while Message owns the
		/// tiles.
		/// </summary>
		public static int    s_nDelay   = 0;
		public static bool   s_bMessage = false;

		public delegate void  EventMemoHandler(object sender, MemoEventArgs e);
	}
}
