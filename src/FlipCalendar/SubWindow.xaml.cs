/*
 * Hosts the calendar control in a title-less window whose placement, zoom, angle and taskbar
 * setting come from the application settings. On SourceInitialized it restores the saved position,
 * removes the system menu and maximize box from the window style and hooks the window procedure.
 * On Loaded it copies the rotate, scale and translate transforms from the calendar's
 * RenderTransform into static fields on App and applies the saved angle and zoom. Keyboard
 * shortcuts and the mouse wheel change zoom, angle, month, year and display options; each zoom or
 * angle change passes App's checks, then saveFormData and frameUpdate, which resizes the window to
 * fit the rotated, scaled calendar.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

using FlipCtrl;
using ControlLibrary;

namespace FlipCalendar
{
    /// <summary>
    /// タイトルのないウィンドウ
    /// </summary>
    public partial class SubWindow : Window
    {
        /// <summary>
        /// Win32 style index and bits used to strip the system menu and maximize box once the
        /// window handle exists.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_SYSMENU = 0x00080000;
        private const uint WS_MAXIMIZEBOX = 0x00010000;

        public SubWindow()
        {
            InitializeComponent();

            Loaded += SubWindow_Loaded;
            KeyDown += SubWindow_KeyDown;

            // Publishes the calendar control through App so other code can reach it.
            App.Calendar = Calendar;

            ShowInTaskbar = Properties.Settings.Default.TaskBarIcon;

            // Runs once the native handle exists, which Handle and the Win32 calls below need.
            SourceInitialized += (s, e) =>
            {
                // A usable placement string has 11 comma-separated fields; anything else is
                // rebuilt from PointX, PointY and DispRate.
                string[] wpos = Properties.Settings.Default.MainWindow.Split(',');

                // メインメニューウインドウの座標情報を入力
                if (wpos.Length != 11)
                {
                    int x = Properties.Settings.Default.PointX;
                    int y = Properties.Settings.Default.PointY;
                    // PointX and PointY are the unscaled calendar's top-left, so the scaled window
                    // keeps the same centre; e.g. with DispRate 150 the left edge becomes PointX
                    // minus a quarter of CALENDAR_WIDTH.
                    Point center = new Point(x + App.CALENDAR_WIDTH / 2, y + App.CALENDAR_HEIGHT / 2); // 中央座
                    double rate = Properties.Settings.Default.DispRate / 100.0;
                    double w = App.CALENDAR_WIDTH * rate;
                    double h = App.CALENDAR_HEIGHT * rate;
                    double left = center.X - w / 2;
                    double top = center.Y - h / 2;

                    //        ShowCmd Max Min X  Y  Style L T R  B 
                    Properties.Settings.Default.MainWindow = string.Format("44,0,1,-1,-1,-1,-1,{0:F0},{1:F0},{2:F0},{3:F0}",
                                    left, top, left + w, top + h);
                }
                WINDOWPLACEMENT placement = WINDOWPLACEMENT.CreateFromCsv(Properties.Settings.Default.MainWindow);
                int ww = placement.rcNormalPosition_right - placement.rcNormalPosition_left;
                int wh = placement.rcNormalPosition_bottom - placement.rcNormalPosition_top;
                // A 128-pixel square around the saved window's centre is handed to CheckScreen,
                // and the saved position is applied only when it returns true.
                int wl = placement.rcNormalPosition_left + ww / 2 - 64;
                int wt = placement.rcNormalPosition_top + wh / 2 - 64;
                int wr = placement.rcNormalPosition_right - ww / 2 + 64;
                int wb = placement.rcNormalPosition_bottom - wh / 2 + 64;

                if(Win32API.CheckScreen(ref wl, ref wt, ref wr, ref wb))
                {
                    // Moves the window only: size, z-order and activation are left untouched.
                    Win32API.SetWindowPos(Handle, 0, placement.rcNormalPosition_left, placement.rcNormalPosition_top, 0, 0, Win32API.SWP_NOSIZE | Win32API.SWP_NOZORDER | Win32API.SWP_NOACTIVATE);
                }

                // The style is read, changed and written back so its other bits survive.
                uint style = (uint)Win32API.GetWindowLongPtr(Handle, GWL_STYLE);

                style &= ~WS_SYSMENU;       // システムメニューのクリア
                style &= ~WS_MAXIMIZEBOX;   // 最大化ボタンのクリア

                Win32API.SetWindowLongPtr(Handle, GWL_STYLE, style);

                HwndSource hWndSource = HwndSource.FromHwnd(Handle);

                if (null != hWndSource)
                {
                    // The hook lets WndProc see raw messages for the Alt+F4 block and for theme
                    // changes.
                    hWndSource.AddHook(WndProc);
                }
            };
            App.StartWeek = Properties.Settings.Default.StartWeek;
        }
        /// <summary>
        /// A new interop helper is made on each read; the handle is only valid after
        /// SourceInitialized.
        /// </summary>
        IntPtr Handle { get { return new WindowInteropHelper(this).Handle; } }
        /// <summary>
        /// Primary monitor area captured on Loaded; saveFormData updates PointX and PointY only
        /// while the window's top-left lies inside it.
        /// </summary>
        Rect m_PrimaryArea;

        private void SubWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // マウスの左ボタンが押された
            this.MouseLeftButtonDown += (se, ex) =>
            {
                // Pressing the left button anywhere on the window drags it, as it has no title
                // bar.
                DragMove();
            };

            this.MouseWheel += SubWindow_MouseWheel;

            // The calendar can ask for the saved angle and zoom to be re-applied through this
            // event.
            Calendar._FormEvent += FormUpdate;
            if(Properties.Settings.Default.Minimized)
            {
                WindowState = WindowState.Minimized;
            }
            // getCalendarForm must run before FormUpdate, which dereferences the transforms it
            // stores on App.
            getCalendarForm();
            FormUpdate(this, new EventArgs());

            m_PrimaryArea = Win32API.GetPrimaryScreen();
        }
        /// <summary>
        /// Expects RenderTransform to be a TransformGroup holding rotate, scale and translate as
        /// its first three children, in that order; otherwise the App fields are left unset.
        /// </summary>
        private void getCalendarForm()
        {
            TransformGroup transform = Calendar.RenderTransform as TransformGroup;
            if (null == transform)
                return;

            RotateTransform rotate = transform.Children[0] as RotateTransform;
            ScaleTransform scale = transform.Children[1] as ScaleTransform;
            TranslateTransform translate = transform.Children[2] as TranslateTransform;

            if (null == rotate || null == scale || null == translate)
                return;

            App._Rotate = rotate;
            App._Scale = scale;
            App._Transl = translate;
        }
        private void FormUpdate(object sender, EventArgs e)
        {
            // Angle is stored in tenths of a degree and zoom in percent, e.g. Angle 450 gives 45
            // degrees and DispRate 125 gives scale 1.25.
            App._Rotate.Angle = Properties.Settings.Default.Angle / 10.0;
            App._Scale.ScaleX = App._Scale.ScaleY = Properties.Settings.Default.DispRate / 100.0;
            frameUpdate();
        }
        /// <summary>
        /// Zoom changes only when App.scaleCheck approves the new rate; approved changes are saved
        /// and the window is resized.
        /// </summary>
        private void ScaleChange(bool up, bool reset = false)
        {
            double rate = App._Scale.ScaleX;

            if (App.scaleCheck(up, ref rate, Calendar, reset))
            {
                App._Scale.ScaleX = App._Scale.ScaleY = rate;
                saveFormData();
                frameUpdate();
            }
        }
        private void AngleChange(bool rev)
        {
            // The angle is floored to whole degrees before App.angleCheck adjusts it.
            double pos = Math.Floor(App._Rotate.Angle);

            if (App.angleCheck(rev, ref pos, Calendar))
            {
                App._Rotate.Angle = pos;
                saveFormData();
                frameUpdate();
            }
        }
        /// <summary>
        /// Rotates the scaled calendar about its centre, shifts it by half the growth of its
        /// bounding box and sizes the window to that box plus a margin that grows with the zoom;
        /// e.g. at rate 1 and 90 degrees a 200 by 100 calendar gives a 100 by 200 box, so X shifts
        /// by -50 and Y by 50.
        /// </summary>
        private void frameUpdate()
        {
            double rate = App._Scale.ScaleX;
            double pos = App._Rotate.Angle;
            Rect r = new Rect(0, 0, App.CALENDAR_WIDTH * rate, App.CALENDAR_HEIGHT * rate);
            RotateTransform rt = new RotateTransform(pos, r.Width / 2, r.Height / 2);
            Rect wct = Rect.Transform(r, rt.Value);

            App._Transl.X = (wct.Width - App.CALENDAR_WIDTH) / 2;
            App._Transl.Y = (wct.Height - App.CALENDAR_HEIGHT) / 2;

            CalendarWindow.Width = wct.Width + 110 * rate;
            CalendarWindow.Height = wct.Height + 96 * rate;
        }
        public void saveFormData()
        {
            // Adding 0.5 before the int cast rounds to nearest, e.g. scale 1.254 saves 125 and
            // angle 4.56 saves 46 tenths.
            Properties.Settings.Default.DispRate = (int)(App._Scale.ScaleX * 100 + 0.5);                // 表示倍率保存
            Properties.Settings.Default.Angle = (int)(App._Rotate.Angle * 10 + 0.5);                    // 角度
            // The unscaled origin is saved only at angle 0 on the primary monitor, reversing the
            // centring done in the constructor.
            if (0 == Properties.Settings.Default.Angle && m_PrimaryArea.Contains(new Point(Left,Top))) // プライマリモニタにある
            {
                double rate = App._Scale.ScaleX;
                Point wp = new Point(Left, Top);
                double w = App.CALENDAR_WIDTH * rate;
                double h = App.CALENDAR_HEIGHT * rate;
                Point center = new Point(wp.X + w / 2, wp.Y + h / 2);

                Properties.Settings.Default.PointX = (int)(center.X - App.CALENDAR_WIDTH / 2);        // メインメニューの座標を保存
                Properties.Settings.Default.PointY = (int)(center.Y - App.CALENDAR_HEIGHT / 2);
            }
            // The full placement is saved every time, whatever the angle or monitor.
            Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);
        }
        /// <summary>
        /// Returns zero for every message; handled is set for Alt+F4 and for messages that
        /// App._Theme.CheckTheme reports.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking Alt+F4 handled blocks it, as the main window does.
            if(Win32API.WM_SYSKEYDOWN == msg && Win32API.VK_F4 == wParam.ToInt32())
            {
                handled = true;
            }
            if (App._Theme.CheckTheme(this, msg, lParam))
            {
                handled = true;
            }
            return IntPtr.Zero;
        }


        // キーが押された
        private void SubWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // True only when Shift is the sole modifier held; Shift together with Ctrl counts as
            // no shift.
            bool shift = (Keyboard.Modifiers == ModifierKeys.Shift);

            switch (e.Key)
            {
                case Key.Escape:
                    // Escape ends the whole application, not just this window.
                    Application.Current.Shutdown();
                    break;
                case Key.Prior:
                case Key.Add:
                    ScaleChange(true);
                    break;
                case Key.Next:
                case Key.Subtract:
                    ScaleChange(false);
                    break;
                case Key.Home:
                    // Home passes reset to App.scaleCheck.
                    ScaleChange(false, true);
                    break;
                case Key.End:
                    break;
                //
                case Key.Z:
                    Calendar.Message("", !shift);
                    break;
                case Key.T:
                    Calendar.Today();
                    break;
                case Key.M:
                    if (shift)
                    {
                        Calendar.MonthDown();
                    }
                    else
                    {
                        Calendar.MonthUp();
                    }
                    break;
                case Key.Y:
                    if (shift)
                    {
                        Calendar.YearDown();
                    }
                    else
                    {
                        Calendar.YearUp();
                    }
                    break;
                case Key.X:
                    {
                        // タッチ入力の対応状況を取得する
                        int vs = Win32API.GetSystemMetrics(Win32API.SystemMetric.SM_DIGITIZER);
                        // タッチが使用可能か調べる
                        if ((vs & 192) != 0)
                        {
                            MsgBox.PopupTip(Calendar, "マルチディスプレイモードでは動作しません");
                        }
                        else
                        {
                            MsgBox.PopupTip(Calendar, "タッチをサポートしていません");
                        }
                    }
                    break;
                case Key.R:
                    AngleChange(shift);
                    break;
                case Key.S:
                    App.Speaking(Calendar);
                    break;
                case Key.Q:
                    // Toggles the SubWindow setting; the message for turning it off says the
                    // change applies on the next start.
                    if (Properties.Settings.Default.SubWindow)
                    {
                        Properties.Settings.Default.SubWindow = false;
                        MsgBox.Show(this, "シングルディスプレイモードに設定しました\n次回の起動で有効になります", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        Properties.Settings.Default.SubWindow = true;
                        MsgBox.Show(this, "マルチディスプレイモードに設定しました", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case Key.W:
                    // Weather display toggles only while WebData reports no error.
                    if (WebData.Error)
                    {
                        MsgBox.Show(this, "ネットワークの接続に失敗しました", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else // 情報有りの時にトグルできる
                    {
                        App.Weather.Disp ^= true;
                        Calendar.Weather(App.Weather.Disp);
                    }
                    break;
                case Key.V:
                    App.AboutDlg(Handle);
                    break;
                case Key.H:
                    // Taskbar visibility is flipped and stored so the constructor restores it next
                    // time.
                    ShowInTaskbar ^= true;
                    Properties.Settings.Default.TaskBarIcon = ShowInTaskbar;
                    break;

                case Key.L:
                    App.VListen.RuleUpdate(true, false);
                    Properties.Settings.Default.Listen = App.VListen.Active;
                    break;
                case Key.O:
                    App.Listening(Calendar);
                    break;

                // These keys are accepted and do nothing.
                case Key.I:
                case Key.J:
                case Key.K:
                case Key.N:
                case Key.P:
                case Key.U:
                    break;
            }
        }
        private void SubWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel zoom works only when DispZoom is on; a positive Delta zooms in.
            if (Properties.Settings.Default.DispZoom)
            {
                ScaleChange(0 < e.Delta);
            }
        }
        // 音声合成要求
        private void window_Talking(object sender, TalkingArgs e)
        {
            // Passes the text of a speech request to App.Voice.
            App.Voice(e.Text);
        }
    }
}
