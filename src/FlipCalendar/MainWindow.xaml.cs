/*
 * Shows the calendar control in a full-screen window and turns keyboard, mouse, wheel and touch
 * input into rotating, scaling and moving it. The constructor sizes the window and hooks its
 * messages once a window handle exists. Loaded attaches the input handlers and takes the
 * calendar's rotate, scale and translate transforms into App fields, so every later handler
 * changes those shared objects. Key, mouse and manipulation-completed paths write angle, scale and
 * position to settings through saveFormData, and FormUpdate reads angle and scale back when the
 * calendar raises its event. A transform-mode flag, set by Shift on a mouse press, decides whether
 * a drag rotates or scales instead of moving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Media;
using System.Windows.Markup;
using ControlLibrary;
using FlipCtrl;

namespace FlipCalendar
{
    /// <summary>
    /// MainWindow.xaml について
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>マウスでドラッグ中か</summary>
        public static bool MouseCapture { get; private set; }
        /// <summary>ドラッグ開始点</summary>
        private Point _dragOffset;
        /// <summary>画像を変形するか</summary>
        private bool _bTransform = false;

        /// <summary>ウィンドウのHandle</summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            KeyDown += MainWindow_KeyDown;

            App.Calendar = Calendar;
            ShowInTaskbar = Properties.Settings.Default.TaskBarIcon;
            // The window handle needed by SetWindowPos, the style calls and the message hook
            // exists only from SourceInitialized on, so this work waits for that event instead of
            // running in the constructor.
            SourceInitialized+=(s,e)=>{
                //フルスクリーン
                Rect r = Win32API.GetPrimaryScreen();
                // The window is given the primary screen's rectangle from
                // Win32API.GetPrimaryScreen; the calendar then moves inside this window through
                // its transforms, not by moving the window.
                Win32API.SetWindowPos(Handle, new IntPtr(-2), (int)r.Left, (int)r.Top, (int)r.Width, (int)r.Height, 0x0040);

                //システムメニューを非表示とする
                uint status = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
                // Only this one style bit is cleared; the rest of the style is written back
                // unchanged.
                status &= ~0x00080000u;
                Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, status);

                //メッセージ取得のフックを行う
                HwndSource.FromHwnd(Handle).AddHook(WndProc);
            };

            //曜日の開始
            App.StartWeek = Properties.Settings.Default.StartWeek;
        }

        /// <summary>
        /// ロードされたイベント
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The manipulation handlers are attached here, but IsManipulationEnabled starts false,
            // so touch gestures stay off until the X key turns them on.
            ManipulationStarting      += MainWindow_ManipulationStarting;
            ManipulationDelta         += MainWindow_ManipulationDelta;
            ManipulationCompleted     += MainWindow_ManipulationCompleted;
            ManipulationInertiaStarting += MainWindow_ManipulationInertiaStarting;
            IsManipulationEnabled      = false;
            MouseLeftButtonDown       += MainWindow_MouseLeftButtonDown;
            MouseLeftButtonUp         += MainWindow_MouseLeftButtonUp;
            MouseMove                 += MainWindow_MouseMove;
            MouseWheel                += MainWindow_MouseWheel;

            // Each time the calendar raises this event, FormUpdate reapplies the stored angle and
            // scale from settings.
            Calendar._FormEvent       += FormUpdate;

            if (Properties.Settings.Default.Minimized) {
                WindowState = WindowState.Minimized;
            }
            // getCalendarForm must run before FormUpdate and the position restore, because both
            // write through App._Rotate, App._Scale and App._Transl, which it takes from the
            // calendar's transform group.
            getCalendarForm();
            FormUpdate(this, new EventArgs());

            //最終位置へ移動
            App._Transl.X = Properties.Settings.Default.PointX;
            App._Transl.Y = Properties.Settings.Default.PointY;
            // A stored position is reset to the origin if the calendar would start more than half
            // off the left or top, or beyond the window's right or bottom edge. For example, with
            // a calendar 800 wide, X = -500 is below -400, so both X and Y become 0.
            if (App._Transl.X < -Calendar.ActualWidth / 2 || Width < App._Transl.X ||
                App._Transl.Y < -Calendar.ActualHeight / 2 || Height < App._Transl.Y) {
                App._Transl.X = App._Transl.Y = 0;
            }
        }

        /// <summary>
        /// カレンダーの回転、拡大、移動の状態を取得
        /// </summary>
        private void getCalendarForm()
        {
            // The group must hold rotate, scale and translate in that order; with any other layout
            // the method returns, and App keeps whatever transforms it had before.
            TransformGroup tg = Calendar.RenderTransform as TransformGroup;
            if (tg == null) {
                return;
            }
            RotateTransform rt    = tg.Children[0] as RotateTransform;
            ScaleTransform  st    = tg.Children[1] as ScaleTransform;
            TranslateTransform tt = tg.Children[2] as TranslateTransform;
            if (rt == null || st == null || tt == null) {
                return;
            }

            App._Rotate = rt;
            App._Scale  = st;
            App._Transl = tt;
        }

        /// <summary>
        /// カレンダーの大きさを変更する
        /// </summary>
        private void ScaleChange(bool up, bool reset = false)
        {
            double rate = App._Scale.ScaleX;
            // App.scaleCheck adjusts rate for the direction or the reset and reports whether the
            // change is allowed; when it returns false, the scale and the settings stay as they
            // were.
            if (!App.scaleCheck(up, ref rate, Calendar, reset)) {
                return;
            }

            App._Scale.ScaleX = App._Scale.ScaleY = rate;
            saveFormData();
        }

        /// <summary>
        /// カレンダーの角度を変更する
        /// </summary>
        /// <param name="rev">逆回転</param>
        private void AngleChange(bool rev)
        {
            // The current angle is floored before App.angleCheck steps it, so 12.7 becomes 12
            // first.
            double angle = Math.Floor(App._Rotate.Angle);
            if (!App.angleCheck(rev, ref angle, Calendar)) {
                return;
            }

            App._Rotate.Angle = angle;
            saveFormData();
        }

        /// <summary>
        /// カレンダーの大きさと角度を情報を保存
        /// </summary>
        private void saveFormData()
        {
            // Scale is stored as a rounded percentage and angle in tenths of a degree, which
            // FormUpdate divides back. A scale of 1.234 gives 123.9, stored as 123; an angle of
            // 12.34 is stored as 123 and read back as 12.3. The position is truncated to whole
            // pixels.
            Properties.Settings.Default.DispRate = (int)(App._Scale.ScaleX * 100 + 0.5);
            Properties.Settings.Default.Angle    = (int)(App._Rotate.Angle * 10 + 0.5); 
            Properties.Settings.Default.PointX   = (int)App._Transl.X;
            Properties.Settings.Default.PointY   = (int)App._Transl.Y;
        }

        /// <summary>
        /// ウィンドウのメッセージがRenderが受取る前に取得するハンドラー
        /// </summary>
        /// <param name="hwnd">ハンドル</param>
        /// <param name="msg">メッセージの種類</param>
        /// <param name="wParam">追加情報</param>
        /// <param name="lParam">追加情報</param>
        /// <param name="handled">処理中か</param>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Alt+F4 arrives as a system key message; marking it handled keeps it from the default
            // processing that would close the window.
            if (msg == Win32API.WM_SYSKEYDOWN && wParam.ToInt32() == Win32API.VK_F4) {
                handled = true;
            }

            // Every message is passed to App._Theme.CheckTheme and marked handled when it returns
            // true; the hook itself always returns zero.
            if (App._Theme.CheckTheme(this, msg, lParam)) {
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// キーが押されたイベント
        /// </summary>
        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Shift pressed alone counts; Shift together with Ctrl or Alt leaves shiftKey
            // false.
            bool shiftKey = Keyboard.Modifiers == ModifierKeys.Shift;
            switch (e.Key) {
            case Key.Escape:
                // Escape first leaves transform mode and hides its marks; only a press made
                // outside that mode shuts the application down.
                if (_bTransform) {
                    _bTransform = false;
                    angleMark.Visibility = scaleMark.Visibility = dragMark.Visibility = Visibility.Collapsed;
                } else {
                    Application.Current.Shutdown();
                }
                break;
            case Key.PageUp:
            case Key.Add:
                ScaleChange(true);
                break;
            case Key.PageDown:
            case Key.Subtract:
                ScaleChange(false);
                break;
            case Key.Home:
                // The reset flag lets App.scaleCheck choose the reset scale instead of stepping up
                // or down.
                ScaleChange(false, true);
                break;
            case Key.Z:
                Calendar.Message("", !shiftKey);
                break;
            case Key.T:
                Calendar.Today();
                break;
            case Key.M:
                if (shiftKey) {
                    Calendar.MonthDown();
                } else {
                    Calendar.MonthUp();
                }
                break;
            case Key.Y:
                if (shiftKey) {
                    Calendar.YearDown();
                } else {
                    Calendar.YearUp();
                }
                break;
            case Key.X:
                int iTouch = Win32API.GetSystemMetrics(Win32API.SystemMetric.SM_DIGITIZER);
                // Manipulation is toggled only when SM_DIGITIZER has NID_MULTI_INPUT or NID_READY
                // (0xc0) set. Otherwise a tip is shown and the state stays as it is.
                if ((iTouch & 0xc0) != 0) {
                    IsManipulationEnabled = !IsManipulationEnabled;
                } else {
                    MsgBox.PopupTip(Calendar, "タッチをサポートしていません", System.Windows.Controls.Primitives.PlacementMode.Center, 2000, 12);
                }
                // Whether or not the toggle happened, the calendar's inhibit mode follows the
                // current manipulation state, and turning touch off also returns the calendar to
                // today.
                Calendar.InhibitMode(IsManipulationEnabled);
                //カレンダーの状態を変更する
                if (IsManipulationEnabled) {
                    Calendar.Message("タッチによる拡大、縮小、回転、移動が可能です。☆☆☆☆☆Ｘキーで解除できます。☆☆☆", true, true);
                } else {
                    Calendar.Today();
                }
                break;
            case Key.R:
                AngleChange(shiftKey);
                break;
            case Key.S:
                App.Speaking(Calendar);
                break;
            case Key.Q:
                if (Properties.Settings.Default.SubWindow) {
                    // Each press flips the SubWindow setting; both dialogs are placed at the
                    // calendar's current translation, using the App calendar size.
                    Properties.Settings.Default.SubWindow = false;
                    MsgBox.Show(this, "シングルディスプレイモードに設定しました", Title,
                        MessageBoxButton.OK, MessageBoxImage.Information, new Rect(App._Transl.X, App._Transl.Y, App.CALENDAR_WIDTH, App.CALENDAR_HEIGHT));
                } else {
                    Properties.Settings.Default.SubWindow = true;
                    MsgBox.Show(this, "マルチディスプレイモードに設定しました\n次回の起動で有効になります", Title,
                        MessageBoxButton.OK, MessageBoxImage.Information, new Rect(App._Transl.X, App._Transl.Y, App.CALENDAR_WIDTH, App.CALENDAR_HEIGHT));
                }
                break;
            case Key.W:
                // After a network error, only the error box is shown and the weather display is
                // left as it is.
                if (WebData.Error) {
                    MsgBox.Show(this, "ネットワークの接続に失敗しました", Title,
                        MessageBoxButton.OK, MessageBoxImage.Error, new Rect(App._Transl.X, App._Transl.Y, App.CALENDAR_WIDTH, App.CALENDAR_HEIGHT));
                    break;
                }
                App.Weather.Disp = !App.Weather.Disp;
                Calendar.Weather(App.Weather.Disp);
                break;
            case Key.V:
                App.AboutDlg(Handle);
                break;
            case Key.H:
                // The taskbar state goes straight to settings, so the constructor restores it on
                // the next start.
                ShowInTaskbar = !ShowInTaskbar;
                Properties.Settings.Default.TaskBarIcon = ShowInTaskbar;
                break;
            case Key.L:
                // The Listen setting copies App.VListen.Active after the rule update instead of
                // being flipped directly, so it records whatever state the update leaves.
                App.VListen.RuleUpdate(true);
                Properties.Settings.Default.Listen = App.VListen.Active;
                break;
            case Key.O:
                App.Listening(Calendar);
                break;
            }
        }

        /// <summary>
        /// 音声が発せられた時の処理
        /// </summary>
        private void window_Talking(object sender, TalkingArgs e)
        {
            // The spoken text is passed to App.Voice unchanged.
            App.Voice(e.Text);
        }

        /// <summary>
        /// ドラッグ開始処理
        /// </summary>
        void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // マウスがクリックされたときのカーソル位置を記録しておく
            UIElement element = sender as UIElement;
            // The position is relative to the element that raised the event and is the start point
            // for both moving and transforming.
            _dragOffset = e.GetPosition(element);
            // カーソルを捉える
            MouseCapture = true;
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving even when the
            // cursor leaves the element during a drag.
            element.CaptureMouse();

            Point dd = Calendar.PointFromScreen(_dragOffset);
            if (!_bTransform) {
                // Shift at press time can only turn transform mode on; once on, it stays on until
                // Escape or a button release clears it.
                _bTransform = Keyboard.Modifiers == ModifierKeys.Shift;
            }
            if (_bTransform) {
                // 回転後から見たドラッグ開始地点を求める
                angleMark.SetValue(Panel.ZIndexProperty, 99);
                // Both marks are placed at the press point, and MouseMove later reads scaleMark's
                // position as the point from which distance and angle are measured.
                angleMark.SetValue(Canvas.LeftProperty, _dragOffset.X);
                angleMark.SetValue(Canvas.TopProperty, _dragOffset.Y);
                scaleMark.SetValue(Panel.ZIndexProperty, 99);
                scaleMark.SetValue(Canvas.LeftProperty, _dragOffset.X);
                scaleMark.SetValue(Canvas.TopProperty, _dragOffset.Y);
                InfomationDisplay();

                // The point is made relative to the calendar's centre and passed through the
                // current rotation, and the result becomes the rotation centre.
                dd.X -= Calendar.ActualWidth / 2;
                dd.Y -= Calendar.ActualHeight / 2;
                Point t = App._Rotate.Transform(dd);
                App._Rotate.CenterX = t.X;
                App._Rotate.CenterY = t.Y;

                // Angle display takes precedence over zoom; when neither setting is on, transform
                // mode is dropped again and the drag just moves the calendar.
                if(Properties.Settings.Default.DispAngle) {
                    angleMark.Visibility = dragMark.Visibility = Visibility.Visible;
                } else if(Properties.Settings.Default.DispZoom) {
                    scaleMark.Visibility = dragMark.Visibility = Visibility.Visible;
                } else {
                    _bTransform = false;
                }
            }
        }

        /// <summary>
        /// ドラッグ終了処理
        /// </summary>
        void MainWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no captured press before it is ignored.
            if (!MouseCapture) {
                return;
            }
            if (_bTransform) {
                _bTransform = false;
                angleMark.Visibility = scaleMark.Visibility = dragMark.Visibility = Visibility.Collapsed;
            }
            MouseCapture = false;
            (sender as UIElement).ReleaseMouseCapture();
        }

        /// <summary>
        /// マウス移動の処理
        /// </summary>
        void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Plain mouse movement does nothing; the handler acts only during a captured drag or
            // while transform mode is on.
            if (!MouseCapture && !_bTransform) {
                return;
            }
            UIElement element = sender as UIElement;
            Point p = e.GetPosition(element);

            if (_bTransform) {
                Point start = new Point((double)scaleMark.GetValue(Canvas.LeftProperty), (double)scaleMark.GetValue(Canvas.TopProperty));
                // The scale is the distance from the press point, doubled and divided by the
                // calendar width: with a calendar 400 wide, a cursor 200 pixels away gives 1.0.
                // The angle is that of the line from press point to cursor in degrees, so a cursor
                // straight below gives 90.
                double rate  = Math.Sqrt(Math.Pow(p.X - start.X, 2) + Math.Pow(p.Y - start.Y, 2)) * 2 / Calendar.ActualWidth;
                double angle = Math.Atan2(p.Y - start.Y, p.X - start.X) * 180 / Math.PI;
                // Zoom and angle are each applied only under their own setting, and a rate that
                // App.scaleCheck rejects leaves the scale unchanged.
                if(Properties.Settings.Default.DispZoom && App.scaleCheck(rate)) {
                    App._Scale.ScaleX = App._Scale.ScaleY = rate;
                }
                if(Properties.Settings.Default.DispAngle) {
                    App._Rotate.Angle = Math.Round(angle);
                }
                InfomationDisplay(angle);

            } else {
                //移動
                App._Transl.X += p.X - _dragOffset.X;
                App._Transl.Y += p.Y - _dragOffset.Y;
                _dragOffset = p;
            }
            // Settings are written on every move event, in both modes.
            saveFormData();
        }

        /// <summary>
        /// マウスホイールの処理
        /// </summary>
        private void MainWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Properties.Settings.Default.DispZoom) {
                return;
            }
            // A positive wheel delta enlarges; zero or negative shrinks.
            ScaleChange(0 < e.Delta);
        }

        /// <summary>
        /// 情報表示
        /// </summary>
        private void InfomationDisplay(double angle = 0)
        {
            // The shown angle is the negated rotation, rounded, and dragMark is placed 10 pixels
            // left of and above the calendar's screen origin.
            Point st = Calendar.PointToScreen(new Point(0, 0));
            RotateTransform rt = new RotateTransform(angle);

            if (Properties.Settings.Default.DispAngle) {
                dragText.Text = String.Format("倍率：{0:F0}% 角度：{1:F0}°", Math.Round(App._Scale.ScaleX * 100), Math.Round(-App._Rotate.Angle));
                angleMark.RenderTransform = rt;
            } else if(Properties.Settings.Default.DispZoom) {
                dragText.Text = String.Format("倍率：{0:F0}%", Math.Round(App._Scale.ScaleX * 100));
                scaleMark.RenderTransform = rt;
            } else {
                // With neither display setting on, the text and the marks are left untouched.
                return;
            }
            dragMark.SetValue(Panel.ZIndexProperty, 99);
            dragMark.SetValue(Canvas.LeftProperty, st.X - 10);
            dragMark.SetValue(Canvas.TopProperty, st.Y - 10);
        }

        /// <summary>
        /// FlipCalendarの変化があれば通知するイベント
        /// </summary>
        void FormUpdate(object sender, EventArgs e)
        {
            // This reverses saveFormData's encoding: a stored Angle of 123 gives 12.3 degrees and
            // a DispRate of 150 gives a scale of 1.5.
            App._Rotate.Angle = Properties.Settings.Default.Angle / 10.0;
            App._Scale.ScaleX = App._Scale.ScaleY = Properties.Settings.Default.DispRate / 100.0;
        }

        /// <summary>
        /// マニピュレーション初期化イベントハンドラー
        /// </summary>
        void MainWindow_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            UIElement element = sender as UIElement;
            // With the window as the container, every delta and the inertia bounds check are
            // measured in window coordinates.
            e.ManipulationContainer = element;
            e.Handled = true;
        }

        /// <summary>
        /// 移動イベントのハンドラー
        /// </summary>
        void MainWindow_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Each axis multiplies the current scale by this step's factor. Both must pass
            // App.scaleCheck and DispZoom must be on, or neither axis changes.
            double rateX = App._Scale.ScaleX * e.DeltaManipulation.Scale.X;
            double rateY = App._Scale.ScaleY * e.DeltaManipulation.Scale.Y;

            if (App.scaleCheck(rateX) && App.scaleCheck(rateY)) {
                if (Properties.Settings.Default.DispZoom) {
                    App._Scale.ScaleX = rateX;
                    App._Scale.ScaleY = rateY;
                }
            }
            // With DispAngle off, the rotation is forced back to zero on every delta; translation
            // is always applied.
            if (Properties.Settings.Default.DispAngle) {
                App._Rotate.Angle += e.DeltaManipulation.Rotation;
            } else {
                App._Rotate.Angle = 0;
            }
            App._Transl.X += e.DeltaManipulation.Translation.X;
            App._Transl.Y += e.DeltaManipulation.Translation.Y;

            e.Handled = true;
            // During inertia, the calendar's transformed bounds, placed at the current
            // translation, are compared with the container. Once they leave it, boundary feedback
            // is reported and the manipulation is completed, which stops the glide.
            if (e.IsInertial) {
                Rect border = new Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
                Rect move = Calendar.RenderTransform.TransformBounds(new Rect(Calendar.RenderSize));
                move.X = App._Transl.X;
                move.Y = App._Transl.Y;
                if (e.IsInertial && !border.Contains(move)) {
                    e.ReportBoundaryFeedback(e.DeltaManipulation);
                    e.Complete();
                }
            }
        }
        /// <summary>
        /// マニピュレーション終了
        /// </summary>
        void MainWindow_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Touch changes reach settings once, when the manipulation ends, instead of on every
            // delta.
            saveFormData();
        }

        /// <summary>
        /// 減速処理（指を離した後の慣性移動時の処理）
        /// </summary>
        void MainWindow_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // Decelerations are in device-independent units, or degrees, per millisecond squared.
            // 10 inches per second squared at 96 units per inch gives 0.00096; expansion uses 0.1
            // inches per second squared and rotation 720 degrees per second squared.
            e.TranslationBehavior.DesiredDeceleration = 10.0 * 96.0 / (1000.0 * 1000.0);
            e.ExpansionBehavior.DesiredDeceleration = 0.1 * 96 / (1000.0 * 1000.0);
            e.RotationBehavior.DesiredDeceleration = 720 / (1000.0 * 1000.0);
            e.Handled = true;
        }
    }
}
