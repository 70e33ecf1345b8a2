/*
 * Font picker dialog: a list of fonts with two Flipper previews of dayInfo that redraw whenever
 * the font or the boundary checkbox changes. The caller sets dayInfo, fontName and Boundary before
 * showing it, and reads fontName and Boundary after OK. The window hooks its own message loop so
 * its themed context menu stands in for the system menu and it follows theme changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using ControlLibrary;
using System.Windows.Controls.Primitives;

using FlipCtrl;

namespace FlipCalendar {
    public partial class SelectFontDlg : Window {
        public DayInfo dayInfo {
            get;
            set;
        }
        public bool Boundary {
            get;
            set;
        }
        public string
        fontName {
            get;
            set;
        }

        private IntPtr Handle {
            get { return new WindowInteropHelper(this).Handle; }
        }

        /// <summary>
        /// Applies the light or dark theme to the window and the font list, and detects theme
        /// changes in WndProc.
        /// </summary>
        ColorTheme _Theme = new ColorTheme();
        public SelectFontDlg() {
            this.InitializeComponent();
            Loaded += new RoutedEventHandler(SelectFont_Loaded);

            //ダイアログFlag
            SourceInitialized += new EventHandler((s, e) => {
                uint flgWindow = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
                flgWindow &= ~0x00020000u;//WS_MINIMIZEBOX
                flgWindow &= ~0x00010000u;//WS_MAXIMIZEBOX
                Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, flgWindow);
            });
        }

        private void SelectFont_Loaded(object sender, RoutedEventArgs e) {
            _Theme.Setup(this, false, true, true);
            fontList.ChangeTheme(_Theme.DarkMode);

            // The hook must be added after the handle exists; WndProc then sees the window's raw
            // messages.
            HwndSource source = HwndSource.FromHwnd(Handle);
            source.AddHook(new HwndSourceHook(WndProc));

            fontList.FirstSelect(fontName);
            // The checkbox is the inverse of Boundary.
            boundBox.IsChecked = !Boundary;
        }
        private void Move_Click(object sender, RoutedEventArgs e) {
            // Starts the keyboard move the native system menu offers; Size_Click starts the resize
            // the same way.
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_MOVE), IntPtr.Zero);
        }
        private void Size_Click(object sender, RoutedEventArgs e) {
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_SIZE), IntPtr.Zero);
        }
        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Placement callback for the system context menu: offset (0,0) pins the menu to the
        /// target's top-left corner.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset) {
            // 左上に表示
            var placement = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        private ContextMenu SystemMenu {
            get { return (Resources["systemMenu"] as ContextMenu); }
        }

        private void ShowContextMenu() {
            if (SystemMenu is null)
                return;

            SystemMenu.Placement = PlacementMode.Custom;
            SystemMenu.CustomPopupPlacementCallback = placePopup;
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;   
        }
        protected override void OnKeyDown(KeyEventArgs e) {
            //Alt+Spaceメニュー
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space) {
                ShowContextMenu();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }
        /// <summary>
        /// システムメニュー・テーマ変更
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Passes each message to Win32API.SystemMenu together with ShowContextMenu. A detected
            // theme change re-themes the font list and marks the message handled.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            if (_Theme.CheckTheme(this, msg, lParam, true)) {
                fontList.ChangeTheme(_Theme.DarkMode);
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Stores the picked family both as the result name and in _FF, which CheckBox_Click reuses
        /// for its redraw.
        /// </summary>
        private void list_FontChanged(object sender, FontChangedEventArgs e) {
            fontName = e.FF.Source;
            _FF = e.FF;
            PreView(e.FF);
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            Boundary = !boundBox.IsChecked.Value;
            PreView(_FF);
        }
        /// <summary>
        /// Stays null until the list reports a font.
        /// </summary>
        private FontFamily _FF = default;
        /// <summary>
        /// flip1 shows the plain ★ preview. flip2 is switched by ChangeDisplay(false, FlipSize) to
        /// the other display length, as SetColor does when rokuyou are shown. Both draw dayInfo, so
        /// it must be set first.
        /// </summary>
        private void PreView(FontFamily family) {
            flip1.FontFamily = family;
            flip1.Text1 =flip1.Text2 = "★";
            flip1.BoundType(Boundary);
            flip1.Flip(dayInfo, 0);

            flip2.FontFamily = family;
            flip2.BoundType(Boundary);
            flip2.ChangeDisplay(false, flip2.FlipSize);
            flip2.Flip(dayInfo, 0);
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal dialog, and the caller's ShowDialog returns
            // true.
            DialogResult = true;
        }
    }
}
