/*
 * Drives a month calendar view made of a year control, a month card, a clock and six week rows.
 * Navigation buttons, the clock's day rollover and power resume all end in Update, which fetches
 * data for the years a view may need. Update then lays out the six rows from the weekday of the
 * 1st and the configured start of week, and enables buttons for the 1 to 9999 year range. The
 * displayed month and colours live in static fields shared with the rows. While inhibited, the
 * navigation entry points do nothing. The settings dialog snapshots every setting before it opens
 * and then redraws only the parts whose values changed.
 */
using ControlLibrary;
using FlipCalendar;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static FlipCalendar.App;
using Properties = FlipCalendar.Properties;

namespace FlipCtrl
{
    public partial class FlipMonth : UserControl
    {
        /// <summary>
        /// Static, so only one settings dialog can be open at a time across all instances; it is
        /// cleared in the finally block even if applying the settings throws.
        /// </summary>
        private static bool _settingRun = false;
        /// <summary>
        /// Month shown, 1 to 12; it stays 0 until the first Update, and Update flips the month card
        /// only when this value changes.
        /// </summary>
        public static int s_nMonth { get; private set; } = 0;
        /// <summary>
        /// Twelve month names indexed by month minus one, shown as the month card's tooltip.
        /// </summary>
        private static string[] s_Wamei =
        [
            "睦月", "如月", "弥生", "卯月", "皐月", "水無月",
            "文月", "葉月", "長月", "神無月", "霜月", "師走",
        ];
        /// <summary>
        /// Spoken readings of the month names, indexed by month minus one;
        /// Month_MouseLeftButtonDown appends "です" to them.
        /// </summary>
        private static string[] s_wYomi =
        [
            "むつき", "きさらぎ", "やよい", "うづき", "さつき", "みなづき",
            "ふみづき", "はづき", "ながつき", "かんなづき", "しもつき", "しわす"
        ];

        /// <summary>
        /// When set, Today, ThisYear, the month and year steps and a Message call with no text
        /// return at once.
        /// </summary>
        private bool _Inhibit;
        /// <summary>
        /// Raised by Display just before a month chosen elsewhere is redrawn.
        /// </summary>
        public event EventHandler _FormEvent;
        public event EventTalkingHandler EventTalking;

        public FlipMonth()
        {
            // Each week row's MemoUpdate hands its changed data to the application notifier, and
            // Clock's day rollover and messages are routed here.
            InitializeComponent();
            SystemEvents.PowerModeChanged += powerModeChanged;
            Loaded += FlipMonth_Loaded;
            Clock.NextDay += ChangeDay;
            Clock.NotifyMsg += NotifyMsg;
            Month.Text1 = Month.Text2 = string.Empty;
            Week1.MemoUpdate += Week_MemoUpdate;
            Week2.MemoUpdate += Week_MemoUpdate;
            Week3.MemoUpdate += Week_MemoUpdate;
            Week4.MemoUpdate += Week_MemoUpdate;
            Week5.MemoUpdate += Week_MemoUpdate;
            Week6.MemoUpdate += Week_MemoUpdate;
        }

        private void powerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // After the system resumes, the clock is cleared and the view jumps back to the
            // current month, because the date may have changed while suspended.
            if (PowerModes.Resume == e.Mode)
            {
                Clock.Clear();
                Today();
            }
        }
        private void FlipMonth_Loaded(object sender, RoutedEventArgs e)
        {
            // Font, boundary and colour are applied before Today, so the first grid Update builds
            // already uses them.
            UpdateNotify();
            UpdateFont();
            BoundType();
            UpdateColor();
            DisplaySecond(Properties.Settings.Default.SecDisplay);
            Today();
        }
        private void Week_MemoUpdate(object sender, MemoEventArgs e)
        {
            UpdateNotify(e.Data);
        }
        public void InhibitMode(bool inhibit)
        {
            // Also disables the close, setup and navigation buttons, so the user cannot move the
            // view while it is held.
            _Inhibit = inhibit;
            btnClose.IsEnabled = btnToday.IsEnabled = btnSetup.IsEnabled =
                btnYearUp.IsEnabled = btnYearDn.IsEnabled =
                btnMonthUp.IsEnabled = btnMonthDn.IsEnabled = !inhibit;
        }
        private void Animation()
        {
            // All six rows add their animations to one storyboard, which starts them together;
            // each row gets its own pair of arguments.
            Storyboard sb = new();
            Week1.Animation(sb, 1, 600);
            Week2.Animation(sb, 4, 600);
            Week3.Animation(sb, 5, 700);
            Week4.Animation(sb, 3, 800);
            Week5.Animation(sb, 6, 800);
            Week6.Animation(sb, 2, 700);
            sb.Begin();
        }
        public void DisplaySecond(bool dispSec)
        {
            Clock.DisplaySecond(dispSec);
            // The clock is widened from 220 to 330 when seconds are shown.
            Clock.Width = dispSec ? 330 : 220;
        }
        private void ChangeDay(object sender, EventArgs e)
        {
            // Runs on the UI thread via the dispatcher and waits 600 ms before showing today's
            // month and refreshing notifications.
            Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(600);
                Today();
                UpdateNotify();
            });
        }
        /// <summary>
        /// A null argument asks the App for a general refresh; Week_MemoUpdate passes the changed
        /// memo instead.
        /// </summary>
        private void UpdateNotify(MemoData data = null)
        {
            (Application.Current as App)?.NotifyUpdate(data);
        }
        private async void NotifyMsg(object sender, MsgEventArgs e)
        {
            if (Application.Current is App app)
            {
                await app.NotifyMsg(sender, e);
                // Only minute messages refresh the weather, and only while it is shown and flagged
                // as updated; Weather then clears the flag, so later minutes skip it until it is
                // set again.
                if ((e.Type & MsgType.Minute) != 0 && App.Weather.Disp && App.Weather.Update)
                {
                    Weather();
                }
            }
        }
        private void Today_Click(object sender, RoutedEventArgs e)
        {
            Today();
        }
        public void Today()
        {
            // Today resets the year to the current one and shows the current month; ThisYear below
            // keeps the displayed month.
            if (_Inhibit)
            {
                return;
            }

            Year.Today();
            Update(DateTime.Now.Month);
        }
        public void ThisYear()
        {
            if (_Inhibit)
            {
                return;
            }

            Year.Today();
            Update(s_nMonth);
        }
        private void Display(int nYear, int nMonth)
        {
            // Update runs before Year.Update, so it still compares nYear with the old
            // FlipYear.s_Year and requests data for a new target year.
            _FormEvent?.Invoke(this, EventArgs.Empty);
            Update(nMonth, nYear);
            Year.Update(FlipYear.s_Year, nYear);
        }
        public void Message(string str = "", bool up = true, bool guide = false)
        {
            // With no text given, the configured message is fetched unless inhibited; an empty
            // result shows nothing.
            if (str.Length == 0)
            {
                if (_Inhibit)
                {
                    return;
                }

                str = MessageText.getMessage(Properties.Settings.Default.Message, up);
            }
            if (str.Length == 0)
            {
                return;
            }

            // The six rows share one start offset for their flip delays, so it is reset before
            // they are fed.
            FlipWeek.s_nDelay = 0;
            for (int w = 0; w < 6; w++)
            {
                // Row w gets the text from index w*7 to the end, not just seven characters: a
                // 10-character string gives row 0 all 10, row 1 the last 3, and rows 2 to 5 an
                // empty string.
                string wm = (w * 7) < str.Length ? str.Substring(w * 7) : string.Empty;
                if (0 == w)
                {
                    Week1.Message(wm, guide);
                }

                if (1 == w)
                {
                    Week2.Message(wm, guide);
                }

                if (2 == w)
                {
                    Week3.Message(wm, guide);
                }

                if (3 == w)
                {
                    Week4.Message(wm, guide);
                }

                if (4 == w)
                {
                    Week5.Message(wm, guide);
                }

                if (5 == w)
                {
                    Week6.Message(wm, guide);
                }
            }

            // The Today button is re-enabled after a message even when the current month is shown,
            // unless inhibited.
            btnToday.IsEnabled = !_Inhibit;
            Event_Talking(this, new TalkingArgs(str));
        }
        /// <summary>
        /// Days in a month with Gregorian leap years: February has 29 when the year divides by 400,
        /// else 28 if it divides by 100 or not by 4, so 1900 gives 28, 2000 and 2024 give 29.
        /// </summary>
        private int MonthDay(int nYear, int nMonth)
        {
            if (2 == nMonth)
            {
                if (0 != (nYear % 400))
                {
                    if (0 == (nYear % 100) || 0 != (nYear % 4))
                    {
                        return 28;
                    }
                }
                return 29;
            }

            if (4 == nMonth || 6 == nMonth || 9 == nMonth || 11 == nMonth)
            {
                return 30;
            }
            return 31;
        }
        private void Update(int nMonth, int nYear = 0)
        {
            if (s_nMonth != nMonth)
            {
                s_nMonth = nMonth;
                Month.Flip(s_nMonth.ToString());
            }

            // A year of 0 means the year the year control already holds.
            if (0 == nYear)
            {
                nYear = FlipYear.s_Year;
            }

            int nDays = MonthDay(nYear, s_nMonth);
            // Data is requested for the target year when it differs from the shown one; otherwise
            // January also requests the previous year and December the next, whose days appear in
            // the spill-over cells.
            int nYearRequest = (nYear != FlipYear.s_Year) ? nYear : 0;
            if (0 == nYearRequest)
            {
                if (1 == s_nMonth)
                {
                    nYearRequest = nYear - 1;
                }
                if (12 == s_nMonth)
                {
                    nYearRequest = nYear + 1;
                }
            }
            if (0 != nYearRequest)
            {
                // Blocks the UI thread until the request finishes, so the week rows below are
                // built after it completes.
                Task.Run(async () =>
                {
                    await Anniversary.Request(nYearRequest);
                }).Wait();
            }
            FlipWeek.s_nYear = nYear;
            FlipWeek.s_nMonth = s_nMonth;
            FlipWeek.s_nDelay = 0;

            // nWeek is the count of leading cells from the previous month: a 1st on Wednesday (3)
            // with StartWeek 1 gives (7 - 1 + 3) % 7 = 2, so row one ends at day 5 and row two
            // starts at 7 - 2 + 1 = 6.
            DateTime now = new(nYear, s_nMonth, 1);
            int nWeek = (int)now.DayOfWeek;
            nWeek = (7 - StartWeek + nWeek) % 7;
            // In January the leading cells come from December of the previous year.
            int nPrevYear = (1 == s_nMonth) ? nYear - 1 : nYear;
            int nPrevMonth = (1 == s_nMonth) ? 12 : s_nMonth - 1;
            Week1.Update(1, nWeek, MonthDay(nPrevYear, nPrevMonth));
            int nDay = 7 - nWeek + 1;
            // Rows two to four never reach the month end, since row four ends at day 28 at most,
            // so they get a fixed 30.
            Week2.Update(nDay, 0, 30);
            nDay += 7;
            Week3.Update(nDay, 0, 30);
            nDay += 7;
            Week4.Update(nDay, 0, 30);
            nDay += 7;
            Week5.Update(nDay, 0, nDays);
            nDay += 7;
            // Row six starts after the last day when the month fits in five rows, for example a
            // 28-day February whose 1st sits in the first column: row six starts at 36, so it gets
            // -1.
            if (nDays < nDay)
            {
                Week6.Update(nDay, -1, nDays);
            }
            else
            {
                Week6.Update(nDay, 0, nDays);
            }

            // Today is offered only when another month is shown; the year and month steps stop at
            // 1 and 9999, the range DateTime accepts.
            btnToday.IsEnabled = nYear != DateTime.Now.Year || s_nMonth != DateTime.Now.Month;
            btnYearUp.IsEnabled = !(9999 == nYear);
            btnYearDn.IsEnabled = !(1 == nYear);
            btnMonthUp.IsEnabled = !((9999 == nYear) && (12 == s_nMonth));
            btnMonthDn.IsEnabled = !((1 == nYear) && (1 == s_nMonth));

            // s_nMonth must be 1 to 12 here, since it indexes the name arrays.
            ToolTip tip = new()
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                Content = s_Wamei[s_nMonth - 1],
            };
            Month.ToolTip = tip;
            Year.WarekiTip(s_nMonth);
            Weather();
        }

        /// <summary>
        /// With up true every row refreshes its weather and a shown forecast has its update flag
        /// cleared; with false the whole month is redrawn through Display instead.
        /// </summary>
        public void Weather(bool up = true)
        {
            if (up)
            {
                Week1.Weather();
                Week2.Weather();
                Week3.Weather();
                Week4.Weather();
                Week5.Weather();
                Week6.Weather();
                if (App.Weather.Disp)
                {
                    App.Weather.Update = false;
                }
            }
            else
            {
                Display(FlipYear.s_Year, s_nMonth);
            }
        }
        private void NextMonth_Click(object sender, RoutedEventArgs e)
        {
            MonthUp();
        }
        public void MonthUp()
        {
            if (_Inhibit)
            {
                return;
            }

            // Stepping past December wraps to January and moves the year first, because Update
            // reads the year from FlipYear.s_Year when none is passed.
            int nMonth = s_nMonth;
            nMonth++;
            if (12 < nMonth)
            {
                nMonth = 1;
                Year.Up();
            }
            Update(nMonth);
        }
        private void BackMonth_Click(object sender, RoutedEventArgs e)
        {
            MonthDown();
        }
        public void MonthDown()
        {
            if (_Inhibit)
            {
                return;
            }

            int nMonth = s_nMonth;
            nMonth--;
            // Stepping before January wraps to December and moves the year back first, for the
            // same reason.
            if (nMonth < 1)
            {
                nMonth = 12;
                Year.Down();
            }
            Update(nMonth);
        }
        private void NextYear_Click(object sender, RoutedEventArgs e)
        {
            YearUp();
        }
        public void YearUp()
        {
            if (_Inhibit)
            {
                return;
            }

            // The year moves and the same month is redrawn for it.
            Year.Up();
            Update(s_nMonth);
        }
        private void BackYear_Click(object sender, RoutedEventArgs e)
        {
            YearDown();
        }
        public void YearDown()
        {
            if (_Inhibit)
            {
                return;
            }

            Year.Down();
            Update(s_nMonth);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            if (_settingRun)
            {
                return;
            }
            _settingRun = true;
            try
            {
                SettingDlg dlg = new()
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Window.GetWindow(this),
                };

                // Every setting is snapshotted here so that, after the dialog closes, each group
                // is redrawn only if its value changed.
                int nDispRate = Properties.Settings.Default.DispRate;
                int nStartWeek = Properties.Settings.Default.StartWeek;
                bool bOthday = Properties.Settings.Default.OverDays;
                bool bDispAng = Properties.Settings.Default.DispAngle;
                bool bDispZoom = Properties.Settings.Default.DispZoom;
                bool bRokuyou = Properties.Settings.Default.Rokuyou;
                bool bBound = Properties.Settings.Default.Boundary;
                bool bListen = Properties.Settings.Default.Listen;
                string strMessage = Properties.Settings.Default.Message;
                System.Windows.Media.Color clTextC = Properties.Settings.Default.TextColor;
                System.Windows.Media.Color clBackC = Properties.Settings.Default.BackColor;
                System.Windows.Media.Color clOtherC = Properties.Settings.Default.Othersday;
                System.Windows.Media.Color clSatuC = Properties.Settings.Default.Saturday;
                System.Windows.Media.Color clSunC = Properties.Settings.Default.Sunday;
                System.Windows.Media.Color clHoliC = Properties.Settings.Default.Holiday;
                System.Windows.Media.Color clTdayC = Properties.Settings.Default.Today;
                System.Windows.Media.Color clMemoC = Properties.Settings.Default.MemoMark;
                System.Windows.Media.Color clLineC = Properties.Settings.Default.Outline;
                System.Windows.Media.Color clRokuy1C = Properties.Settings.Default.Rokuyou1;
                System.Windows.Media.Color clRokuy2C = Properties.Settings.Default.Rokuyou2;
                System.Windows.Media.Color clRokuy3C = Properties.Settings.Default.Rokuyou3;
                System.Windows.Media.Color clRokuy4C = Properties.Settings.Default.Rokuyou4;
                System.Windows.Media.Color clRokuy5C = Properties.Settings.Default.Rokuyou5;
                System.Windows.Media.Color clRokuy6C = Properties.Settings.Default.Rokuyou6;
                System.Windows.Media.Color clHeadTC = Properties.Settings.Default.HeadTip;
                System.Windows.Media.Color clTextTC = Properties.Settings.Default.TextTip;
                System.Windows.Media.Color clBackTC = Properties.Settings.Default.BackTip;
                string fontName = Properties.Settings.Default.FontName;

                dlg.EventTalking += Event_Talking;
                bool? retval = dlg.ShowDialog();
                // When the dialog returns false, the only work left is a redraw for a memo change
                // made inside it.
                MessageText.Reset();
                if (false == retval)
                {
                    if (dlg.MemoUpdate)
                    {
                        Display(dlg.Year, dlg.Month);
                        UpdateNotify();
                    }
                    return;
                }

                // StartWeek is refreshed before any redraw so the new first weekday shifts the
                // grid; the row animation runs on every accepted dialog.
                StartWeek = Properties.Settings.Default.StartWeek;
                bool newRokuyou = (bRokuyou != Properties.Settings.Default.Rokuyou);
                Animation();
                DisplaySecond(Properties.Settings.Default.SecDisplay);
                bool newOthersDay = (bOthday != Properties.Settings.Default.OverDays);
                bool newTextColor = (clTextC != Properties.Settings.Default.TextColor || clBackC != Properties.Settings.Default.BackColor);
                bool newOtherColor = (clOtherC != Properties.Settings.Default.Othersday ||
                    clSatuC != Properties.Settings.Default.Saturday || clSunC != Properties.Settings.Default.Sunday ||
                    clHoliC != Properties.Settings.Default.Holiday || clTdayC != Properties.Settings.Default.Today ||
                    clMemoC != Properties.Settings.Default.MemoMark || clLineC != Properties.Settings.Default.Outline ||
                    clRokuy1C != Properties.Settings.Default.Rokuyou1 || clRokuy2C != Properties.Settings.Default.Rokuyou2 ||
                    clRokuy3C != Properties.Settings.Default.Rokuyou3 || clRokuy4C != Properties.Settings.Default.Rokuyou4 ||
                    clRokuy5C != Properties.Settings.Default.Rokuyou5 || clRokuy6C != Properties.Settings.Default.Rokuyou6 ||
                    clHeadTC != Properties.Settings.Default.HeadTip || clTextTC != Properties.Settings.Default.TextTip ||
                    clBackTC != Properties.Settings.Default.BackTip);

                bool newMessage = strMessage != Properties.Settings.Default.Message;
                if (newMessage)
                {
                    MemoUpdate = true;
                }
                if (bBound != Properties.Settings.Default.Boundary)
                {
                    BoundType();
                }
                if (bListen != Properties.Settings.Default.Listen)
                {
                    // If the listening state cannot be switched, the setting is turned back off so
                    // it matches the actual state.
                    if (!VListen.SetState(Properties.Settings.Default.Listen))
                    {
                        Properties.Settings.Default.Listen = false;
                    }
                }
                if (fontName != Properties.Settings.Default.FontName)
                {
                    UpdateFont();
                }
                if (newTextColor || newOtherColor)
                {
                    UpdateColor();
                }
                // A shown message is re-run when only text colours changed or the message text
                // changed; any other layout, colour, date or memo change redraws the month
                // instead.
                if (FlipWeek.s_bMessage && ((newTextColor && !newOtherColor) || newMessage))
                {
                    Message();
                }
                else if (newOthersDay || newTextColor || newOtherColor || newRokuyou || dlg.MemoUpdate ||
                    dlg.Year != FlipYear.s_Year || dlg.Month != s_nMonth || nDispRate != Properties.Settings.Default.DispRate ||
                    bDispAng != Properties.Settings.Default.DispAngle || bDispZoom != Properties.Settings.Default.DispZoom ||
                    nStartWeek != Properties.Settings.Default.StartWeek || bBound != Properties.Settings.Default.Boundary)
                {
                    Display(dlg.Year, dlg.Month);
                    UpdateNotify();
                }
                // The weather source is refreshed before the rows redraw their weather from it.
                if (App.Weather.Update)
                {
                    Weather6.Update();
                }
                if (App.Weather.Disp)
                {
                    Weather();
                }
            }
            catch
            {
            }
            finally
            {
                _settingRun = false;
            }
        }
        public void BoundType()
        {
            Year.BoundType();
            Month.BoundType(Properties.Settings.Default.Boundary);
            // The month card is flipped again after the boundary change so it shows the current
            // month in the new style.
            Month.Flip(s_nMonth.ToString());
            Clock.BoundType();
            Week1.BoundType();
            Week2.BoundType();
            Week3.BoundType();
            Week4.BoundType();
            Week5.BoundType();
            Week6.BoundType();
        }
        public void UpdateFont()
        {
            Year.SetFont();
            Month.SetFont(Properties.Settings.Default.FontName);
            Clock.SetFont();
            Week1.SetFont();
            Week2.SetFont();
            Week3.SetFont();
            Week4.SetFont();
            Week5.SetFont();
            Week6.SetFont();
        }
        public void UpdateColor()
        {
            // Colours go into FlipWeek's static fields, which all week rows read; the year, month
            // and clock controls are given theirs directly below.
            FlipWeek.s_nOthersday = Properties.Settings.Default.Othersday;   // 通常日カード
            FlipWeek.s_nSunday = Properties.Settings.Default.Sunday;         // 日曜カード
            FlipWeek.s_nSaturday = Properties.Settings.Default.Saturday;     // 土曜カード
            FlipWeek.s_nTextColor = Properties.Settings.Default.TextColor;   // テキスト色
            FlipWeek.s_nToday = Properties.Settings.Default.Today;           // 今日カード
            FlipWeek.s_nBackColor = Properties.Settings.Default.BackColor;   // 背景色
            FlipWeek.s_nHoliday = Properties.Settings.Default.Holiday;       // 祝日カード
            FlipWeek.s_nMemoMark = Properties.Settings.Default.MemoMark;     // メモマーク
            FlipWeek.s_nOutline = Properties.Settings.Default.Outline;       // カードの線色
            FlipWeek.s_nRokuy1 = Properties.Settings.Default.Rokuyou1;       // 六曜下部色(大安)
            FlipWeek.s_nRokuy2 = Properties.Settings.Default.Rokuyou2;       // 六曜下部色(赤口)
            FlipWeek.s_nRokuy3 = Properties.Settings.Default.Rokuyou3;       // 六曜下部色(先勝)
            FlipWeek.s_nRokuy4 = Properties.Settings.Default.Rokuyou4;       // 六曜下部色(友引)
            FlipWeek.s_nRokuy5 = Properties.Settings.Default.Rokuyou5;       // 六曜下部色(先負)
            FlipWeek.s_nRokuy6 = Properties.Settings.Default.Rokuyou6;       // 六曜下部色(仏滅)

            Year.SetColor(FlipWeek.s_nTextColor, FlipWeek.s_nBackColor, FlipWeek.s_nOutline);
            Month.SetColor(FlipWeek.s_nTextColor, FlipWeek.s_nBackColor, FlipWeek.s_nOutline);
            Clock.SetColor(FlipWeek.s_nTextColor, FlipWeek.s_nBackColor, FlipWeek.s_nOutline);
        }
        private void Event_Talking(object sender, TalkingArgs e)
        {
            // Speech is forwarded only when talking is enabled and someone listens; both Message
            // and the settings dialog route their text through here.
            if (!VTalk.Talk || EventTalking == null)
            {
                return;
            }
            EventTalking(this, new TalkingArgs(e.Text));
        }
        private void Month_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!VTalk.Talk || EventTalking == null)
            {
                return;
            }
            // Clicking the month card speaks the reading of the shown month.
            EventTalking(this, new TalkingArgs(s_wYomi[s_nMonth - 1] + "です"));
        }
    }
}
