/*
 * Shows the current time on three flip-digit controls and keeps it moving with a DispatcherTimer
 * that ticks about once a second. timer_Tick counts hours, minutes and seconds itself and then
 * corrects them from the system clock at each minute rollover. It flips only the digits that
 * changed and raises NextDay when the hour wraps. It also builds a MsgType flag set and sends it
 * through NotifyMsg two seconds later. DisplaySecond moves the timer between per-second and
 * per-minute ticking; hiding seconds takes effect at the next minute rollover.
 */
namespace FlipCtrl {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// FlipClock
    /// </summary>
    public partial class FlipClock : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Signature of NotifyMsg, which carries the MsgType flags gathered in one tick.
        /// </summary>
        public delegate void EventMsgHandler(object sender, FlipCalendar.MsgEventArgs e);

        private enum IntervalMode { Second, Minute }
        /// <summary>
        /// In Second mode a tick is about 998 ms and seconds are counted; in Minute mode a tick is
        /// just under 60 s and every tick is treated as a minute rollover.
        /// </summary>
        private IntervalMode _timerMode;
        /// <summary>
        /// Set when the timer should move to Minute mode at the next rollover; timer_Tick acts on
        /// it and clears it.
        /// </summary>
        private bool _bTrigger;
        /// <summary>
        /// -1 makes the next tick read all three values from the clock, and because each differs
        /// from -1, all three digits flip.
        /// </summary>
        public void Clear() { tellerH = tellerM = tellerS = -1; }

        #region Clock
        private DispatcherTimer _timer = new DispatcherTimer();
        private int tellerS = -1;
        private int tellerM = -1;
        private int tellerH = -1;

        public event EventHandler NextDay;
        public event ControlLibrary.EventTalkingHandler EventTalking;
        public event EventMsgHandler NotifyMsg;

        public FlipClock()
        {
            this.InitializeComponent();
            Loaded += FlipClock_Loaded;
        }
        private void FlipClock_Loaded(object sender, RoutedEventArgs e)
        {
            FlipSeconds.Text1 = FlipSeconds.Text2 = string.Format("{0:00}", DateTime.Now.Second);
            FlipMinutes.Text1 = FlipMinutes.Text2 = string.Format("{0:00}", DateTime.Now.Minute);
            FlipHours.Text1 = FlipHours.Text2 = string.Format("{0,2}", DateTime.Now.Hour);
            _timerMode = IntervalMode.Second;
            // The interval is slightly under one second; within a minute the seconds are counted,
            // and they are corrected from the clock only at a rollover.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 998); _timer.Tick += timer_Tick; _timer.Start();
        }

        /// <summary>
        /// Clearing _bTrigger first cancels a pending move to Minute mode when seconds are shown
        /// again, and showing them switches modes at once. Hiding them in Second mode only sets
        /// _bTrigger, so the slow interval starts from a rollover.
        /// </summary>
        public void DisplaySecond(bool disp)
        {
            FlipSeconds.Display(disp);
            _bTrigger = false;
            if (true == disp)
            {
                // 秒表示を設定されたら直ちに次回から秒単位で表示する。
                if (IntervalMode.Second == _timerMode) { return; }
                // tellerS = -1 sends the next tick down the startup branch, so all three counters
                // are read again from the clock.
                _timer.Stop(); _timerMode = IntervalMode.Second; tellerS = -1; _timer.Interval = new TimeSpan(0, 0, 0, 0, 998); _timer.Start();
            }
            else
            {
                if (IntervalMode.Minute == _timerMode) { return; }
                _bTrigger = true;
            }
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // These snapshots decide which digits flip and which flags are set below.
            int oldS = tellerS; int oldM = tellerM; int oldH = tellerH;
            if (0 > tellerS)
            {
                // 起動時
                tellerS = DateTime.Now.Second; tellerM = DateTime.Now.Minute; tellerH = DateTime.Now.Hour;
            }
            else if (59 == tellerS || IntervalMode.Minute == _timerMode)
            {
                // 59秒→カウントアップ
                tellerS = 0;
                // Example: 23:59:59 counts on to 0:00:00 and raises NextDay.
                if (59 == tellerM) { tellerM = 0; if (23 == tellerH) { tellerH = 0; NextDay?.Invoke(this, new EventArgs()); } else { tellerH++; } }
                else { tellerM++; }
                // The counted values are overwritten by the real time so drift or missed ticks
                // never build up. An hour that went back means midnight passed between ticks.
                if (tellerS != DateTime.Now.Second) { tellerS = DateTime.Now.Second; }
                if (tellerM != DateTime.Now.Minute) { tellerM = DateTime.Now.Minute; }
                // An hour lower than the counted one, such as 23 counted and 0 read, means the day
                // changed without a counted wrap, so NextDay is raised here.
                if (tellerH != DateTime.Now.Hour) { if (DateTime.Now.Hour < tellerH) { NextDay?.Invoke(this, new EventArgs()); } tellerH = DateTime.Now.Hour; }
                if (IntervalMode.Second == _timerMode && true == _bTrigger)
                {
                    // 1000 * 60 - 12 gives 59988 ms, so each tick comes just before the next
                    // minute boundary.
                    _timer.Stop(); _timerMode = IntervalMode.Minute; _bTrigger = false; _timer.Interval = new TimeSpan(0, 0, 0, 0, 1000 * 60 - 12); _timer.Start();
                }
                else if (IntervalMode.Minute == _timerMode && tellerS != 0)
                {
                    // タイマーの遅延により秒がずれる事があるので秒単位表示に切り替える
                    _timer.Stop(); _timerMode = IntervalMode.Second; _bTrigger = true; _timer.Interval = new TimeSpan(0, 0, 0, 0, 998); _timer.Start();
                }
            }
            else { tellerS++; }
            FlipCalendar.MsgType msg = FlipCalendar.MsgType.None;
            // Seconds alone add no flag, so a tick that changes only the second sends no message
            // unless Notify is set.
            if (oldS != tellerS) { FlipSeconds.Flip(string.Format("{0:00}", tellerS), ""); }
            if (oldM != tellerM)
            {
                FlipMinutes.Flip(string.Format("{0:00}", tellerM), "");
                msg |= FlipCalendar.MsgType.Minute;
                // M10 marks minutes 0, 10, 20, 30, 40 and 50.
                if (10 == tellerM || 20 == tellerM || 30 == tellerM || 40 == tellerM || 50 == tellerM || 0 == tellerM) { msg |= FlipCalendar.MsgType.M10; }
            }
            if (oldH != tellerH) { FlipHours.Flip(string.Format("{0,2}", tellerH), ""); msg |= FlipCalendar.MsgType.Hour; }
            // While App.NotifyTime is true, msg is nonzero on every tick, so a message is sent
            // each time.
            if (true == FlipCalendar.App.NotifyTime) { msg |= FlipCalendar.MsgType.Notify; }
            if (null != NotifyMsg && 0 != msg)
            {
                // The 2000 ms wait runs on the dispatcher, and msg is captured as it stood in this
                // tick.
                Dispatcher.InvokeAsync(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(2000);
                    NotifyMsg(this, new FlipCalendar.MsgEventArgs(msg));
                });
            }        }
        #endregion

        #region Font
        /// <summary>
        /// After the boundary setting is applied, the current counters are flipped again so the new
        /// style is drawn at once.
        /// </summary>
        public void BoundType()
        {
            FlipHours.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);
            FlipMinutes.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);
            FlipSeconds.BoundType(FlipCalendar.Properties.Settings.Default.Boundary);
            FlipHours.Flip(string.Format("{0,2}", tellerH), "");
            FlipMinutes.Flip(string.Format("{0:00}", tellerM), "");
            FlipSeconds.Flip(string.Format("{0:00}", tellerS), "");
        }
        public void SetFont() 
        {
            FlipHours.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
            FlipMinutes.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
            FlipSeconds.SetFont(FlipCalendar.Properties.Settings.Default.FontName);
        }
        public void SetColor(Color text, Color back, Color waku)
        {
            FlipHours.SetColor(text, back, waku);
            FlipMinutes.SetColor(text, back, waku);
            FlipSeconds.SetColor(text, back, waku);
        }
        #endregion

        private void Clock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SpeekTime();
        }
        /// <summary>
        /// The phrase comes from the texts shown on screen. Leading zeros are stripped from the
        /// minutes, so "05" becomes "5" and "00" becomes empty, which picks the hour-only phrase.
        /// </summary>
        public void SpeekTime()
        {
            if (false == FlipCalendar.App.VTalk.Talk || null == EventTalking) { return; }
            string text = FlipMinutes.Text2.TrimStart(new char[] { '0' });
            if (0 == text.Length)
            { EventTalking(this, new ControlLibrary.TalkingArgs(FlipHours.Text2 + "時です")); }
            else { EventTalking(this, new ControlLibrary.TalkingArgs(FlipHours.Text2 + "時" + text + "分です")); }
        }
    }
}
