/*
 * A modal settings window for the flip calendar. The constructor and the Loaded handler copy saved
 * settings and the live voice state into private fields and controls. The handlers edit only those
 * working copies; the colour and rokuyou handlers also rebuild preview tooltips. button_Ok_Click
 * validates the year, writes everything back to Properties.Settings.Default and App.Weather, and
 * sets DialogResult so the caller can read Year, Month and MemoUpdate. Closing without OK puts the
 * speaker and voice flag in App.VTalk back to their values at open. CheckYear turns era-prefixed
 * or relative year text into a plain year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Policy;
using System.IO;
using ControlLibrary;
using FlipCtrl;

namespace FlipCalendar
{
    public partial class SettingDlg : Window
    {
        /// <summary>
        /// View model bound as Message.DataContext that carries the microphone listen flag. Changes
        /// go through the base class SetProperty. The flag is saved to settings only in
        /// button_Ok_Click, so a cancelled dialog discards it.
        /// </summary>
        public class MicMode : ViewModelBase
        {
            private bool _Listen;
            public bool Listen { get { return _Listen; } set { SetProperty(ref _Listen, value); } }
            //
            public MicMode(bool listen) 
            {  
                // Assigns the backing field directly, so SetProperty is not called while the
                // object is being built.
                _Listen = listen;
            }
        }
        //
        public event EventTalkingHandler EventTalking;
        //
        public TipData tipData { get { return tipColor.xData; } }
        /// <summary>
        /// The defaults are overwritten in the constructor from FlipYear.s_Year and
        /// FlipMonth.s_nMonth. Year and Month are replaced only after the OK handler accepts the
        /// year text, so the caller should read them only when ShowDialog returned true. CheckYear
        /// also uses Year as the base for "+n" and "-n" input.
        /// </summary>
        public int Year { get; private set; } = 2021;
        public int Month { get; private set; } = 1;
        /// <summary>
        /// Set to true when the memo list dialog confirms, or when weekplan or monthplan reports an
        /// update. Nothing in this class sets it back to false.
        /// </summary>
        public bool MemoUpdate { get; private set; } = false;
        //
        static int s_nTab = 0;
        /// <summary>
        /// Index into App.Weeks for the first weekday shown. ComboWeek_SelectionChanged sets it
        /// from the user's choice.
        /// </summary>
        int _nStartWeek = 0;
        /// <summary>
        /// Boundary flag and font name, both edited through SelectFontDlg. setToolTip applies them
        /// to every preview it draws.
        /// </summary>
        bool _Boundary = true;
        /// <summary>
        /// When true, the Sunday combo edits the holiday colour instead of the Sunday colour. It
        /// starts false for each new dialog.
        /// </summary>
        bool _Holiday = false;
        /// <summary>
        /// Becomes true only at the end of SettingDlg_Loaded. The tab and list selection handlers
        /// return early until then, so the SelectedIndex assignments in the constructor and Loaded
        /// do not switch tabs, rebuild previews or fetch weather data.
        /// </summary>
        Boolean _bLoadend = false;
        /// <summary>
        /// The date the year-month calendar popup is showing. It is updated as the user moves
        /// through the popup and read when a month is picked.
        /// </summary>
        DateTime _YMselect = new DateTime();
        //
        Color _clrTextColor = new Color();
        Color _clrBackColor = new Color();
        Color _clrOthersday = new Color();
        Color _clrMemoMark = new Color();
        Color _clrSaturday = new Color();
        Color _clrSunday = new Color();
        Color _clrHoliday = new Color();
        Color _clrToday = new Color();
        Color _clrOutline = new Color();
        //
        Color _clrRokuyou1 = new Color();
        Color _clrRokuyou2 = new Color();
        Color _clrRokuyou3 = new Color();
        Color _clrRokuyou4 = new Color();
        Color _clrRokuyou5 = new Color();
        Color _clrRokuyou6 = new Color();
        //
        string _strFontName;
        //
        int _Talker = 0;
        bool _Voice = false;
        //
        ColorTheme _Theme = new ColorTheme();
        /// <summary>
        /// Creates a new WindowInteropHelper on each read. It gives a usable handle only once the
        /// window's native handle exists, which is why the hook is added in Loaded.
        /// </summary>
        private nint Handle => new WindowInteropHelper(this).Handle;
        /// <summary>
        /// The custom system menu from the window resources. It is null if the key is missing or is
        /// not a ContextMenu, and ShowContextMenu checks for that.
        /// </summary>
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;
        //
        WeatherData _weather = new WeatherData(); 
        //
        public SettingDlg()
        {
            // Must run first, because everything below uses controls named in the XAML.
            InitializeComponent();
            //
            Loaded += SettingDlg_Loaded;
            Unloaded += SettingDlg_Unloaded;
            //
            Year = FlipYear.s_Year;
            Month = FlipMonth.s_nMonth;
            //
            SourceInitialized += (s, e) => { Win32API.SetWindowPosition(Properties.Settings.Default.SettingDlg, this, true, true); };
            // DialogResult is still null here when the window closes any way other than OK, such
            // as Close_Click or the system close command. In that case the voice changes already
            // applied to App.VTalk are undone. The window position is saved in every case.
            Closing += (s, e) =>
            {
                if (DialogResult == null)
                {
                    App.VTalk.AvatorNo = _Talker;
                    App.VTalk.Talk = _Voice; // 戻す
                }
                //
                Properties.Settings.Default.SettingDlg = Win32API.GetWindowPosition(this, "");
            };
            // Works on a copy so that browsing places and cities does not change App.Weather
            // unless OK is pressed.
            _weather.Copy(App.Weather);
            // Fills the place list and remembers the index of the entry whose code matches the
            // current one. If several match, the last one wins. If none match, the first entry
            // (index 0) is selected.
            int nIdx1 = 0;
            int nIdx2 = 0;
            foreach (var place in WeatherData.PlaceCode)
            {
                _list1.Items.Add(new LocalCode() { Title = place.place, Code = place.code });
                if (place.code == _weather.Code)
                    nIdx2 = nIdx1;
                nIdx1++;
            }
            // Loads the city list for the current place. If GetCityList returns false, _list2
            // stays empty.
            if(_weather.GetCityList(_weather.Code))
            {
                foreach (var city in _weather.CityList)
                {
                    _list2.Items.Add(new LocalCode() { Title = city.city, Code = city.url });
                }
            }
            // These selection changes raise the list handlers, but _bLoadend is still false, so no
            // new city list is built and no weather data is fetched.
            _list1.SelectedIndex = nIdx2;
            _list2.SelectedIndex = _weather.Index;
            //
            _nStartWeek = Properties.Settings.Default.StartWeek;
            _clrTextColor = Properties.Settings.Default.TextColor;
            _clrBackColor = Properties.Settings.Default.BackColor;
            _clrOthersday = Properties.Settings.Default.Othersday;
            _clrMemoMark = Properties.Settings.Default.MemoMark;
            _clrSaturday = Properties.Settings.Default.Saturday;
            _clrSunday   = Properties.Settings.Default.Sunday;
            _clrHoliday  = Properties.Settings.Default.Holiday;
            _clrToday    = Properties.Settings.Default.Today;
            _clrOutline  = Properties.Settings.Default.Outline;
            //
            _clrRokuyou1 = Properties.Settings.Default.Rokuyou1;
            _clrRokuyou2 = Properties.Settings.Default.Rokuyou2;
            _clrRokuyou3 = Properties.Settings.Default.Rokuyou3;
            _clrRokuyou4 = Properties.Settings.Default.Rokuyou4;
            _clrRokuyou5 = Properties.Settings.Default.Rokuyou5;
            _clrRokuyou6 = Properties.Settings.Default.Rokuyou6;
            //
            _strFontName = Properties.Settings.Default.FontName;
            _Boundary = Properties.Settings.Default.Boundary;
            //
            _Talker = App.VTalk.AvatorNo;
            _Voice = App.VTalk.Talk;
            //
            Message.DataContext = new MicMode(Properties.Settings.Default.Listen);
            //
            textYear.GotFocus += (s, e) => 
            {
                // Selects the whole year text on focus so that typing replaces it.
                textYear.SelectAll();
            };
            // On the first click into an unfocused box, the click is consumed and focus is set
            // directly. Otherwise the mouse press would place the caret and clear the selection
            // made by GotFocus.
            textYear.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (!textYear.IsFocused)
                {
                    e.Handled = true;
                    textYear.Focus();
                }
            };
            // The year-month label toggles a calendar popup that opens in year view. If the year
            // text is not a year from 1 to 9999, the last accepted Year is used. The popup's month
            // comes from the spinner, so it must hold 1–12 for the DateTime constructor.
            lblYM.MouseDown += (s, e) =>
            {
                // A second click on the label just closes the popup.
                if(YMpopup.IsOpen)
                {
                    YMpopup.IsOpen = false;
                }
                else
                {
                    int nYear;
                    if (!int.TryParse(textYear.Text, out nYear) || nYear < 1 || 9999 < nYear)
                        nYear = Year;
                    // decimal.ToInt32 truncates toward zero, so 3.9 would give 3.
                    int nMonth = decimal.ToInt32(textMonth.MyValue);
                    // Opening in year view means picking a month switches the calendar to month
                    // view, and the DisplayModeChanged handler treats that switch as the user's
                    // choice.
                    YMsel.DisplayMode = CalendarMode.Year;
                    // Example: with year text "R3", which is not a number, and Year equal to 2021,
                    // the popup opens on January of 2021 if the spinner holds 1.
                    YMsel.DisplayDate = _YMselect = new DateTime(nYear, nMonth, 1);
                    YMpopup.IsOpen = true;
                }
            };
            // Switching to month view means a month was clicked in year view. The year and month
            // tracked in _YMselect are copied into the inputs and the popup closes.
            YMsel.DisplayModeChanged += (s, e) =>
            {
                if (e.NewMode == CalendarMode.Month)
                {
                    textYear.Text = $"{_YMselect.Year}";
                    textMonth.MyValue = _YMselect.Month;
                    YMpopup.IsOpen = false;
                }
            };
            YMsel.DisplayDateChanged += (s, e) =>
            {
                // Follows every change of display date, such as the user paging between years, so
                // _YMselect matches what the popup shows.
                _YMselect = e.AddedDate.Value;
            };
            YMsel.MouseLeave += (s, e) =>
            {
                // Leaving the calendar with the mouse closes the popup without changing the
                // inputs.
                if (YMpopup.IsOpen)
                {
                    YMpopup.IsOpen = false;
                }
            };
        }

        private void SettingDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets up the theme and applies its current dark or light state before anything is
            // shown.
            _Theme.Setup(this, false, true, true);
            ChangeTheme(_Theme.DarkMode);
            //
            HwndSource hs = HwndSource.FromHwnd(Handle);
            hs.AddHook(WndProc);

            checkBox_Sec.IsChecked = Properties.Settings.Default.SecDisplay;
            checkBox_Day.IsChecked = Properties.Settings.Default.OverDays;
            //
            checkRotate.IsChecked = Properties.Settings.Default.DispAngle;
            checkZoomng.IsChecked = Properties.Settings.Default.DispZoom;
            // The size label and slider are enabled only while zoom is on; checkZoomng_Click keeps
            // them in step later.
            labSize.IsEnabled = sliderDisp.IsEnabled = Properties.Settings.Default.DispZoom;
            //
            textYear.Text = Year.ToString();
            textMonth.MyValue = Month;
            //
            if(App.VoiceSupport)
            {
                btnLisen.Visibility = App.VListen.Enable ? Visibility.Visible : Visibility.Collapsed;
                btnSpeek.Visibility = Visibility.Visible;
                btnVoice.Visibility = Visibility.Visible;
                //
                App.VTalk.SetPopupMenu(btnSpeek, App.vTalkList);
                SpeekStyle();
                LisenStyle();
            }
            else
            {
                btnLisen.Visibility = Visibility.Collapsed;
                btnSpeek.Visibility = Visibility.Collapsed;
                btnVoice.Visibility = Visibility.Collapsed;
            }
            sliderDisp.Value = Properties.Settings.Default.DispRate;
            //
            btnMemo.IsEnabled = (0 < App.MemoList.Count);
            //
            if (0 < Properties.Settings.Default.Message.Length)
            {
                msgText.Text = Properties.Settings.Default.Message;
            }
            else
            {
                msgText.Text = msgData.getPageData();
            }
            msgData.setTextData(msgText.Text, pageLbel, buttonUp, buttonDn);
            //
            TabItem tab = tabControl1.Items[s_nTab] as TabItem;
            if (tab != null)
                tab.IsSelected = true;
            //
            checkStart.IsChecked = File.Exists(App.StartupFile);
            checkRokuyou.IsChecked = Properties.Settings.Default.Rokuyou;
            //
            ToolTip toolTip = new ToolTip();
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // Explains the era prefixes and the relative "+1" and "-1" forms that CheckYear
            // accepts.
            toolTip.Content = "和暦指定の例\n明治: M1\n大正: T1\n昭和: S1\n平成: H1\n令和: R1\n翌年: +1\n前年: -1";
            textYear.ToolTip = toolTip;
            //
            _bLoadend = true;
        }

        /// <summary>
        /// Sets the colours used by the weather panel's bindings (InputBack, ListBack, Forecast,
        /// ListText) and the shared ControlLightColor resource. It runs on load and again from
        /// WndProc whenever the system theme changes.
        /// </summary>
        void ChangeTheme(bool dark)
        {
            if(dark)
            {
                Weather.DataContext = new
                {
                    InputBack = Brushes.White,
                    ListBack = (SolidColorBrush)new BrushConverter().ConvertFrom("#252526"),
                    Forecast = Colors.White,
                    ListText = Colors.Cyan,
                };
                Resources["ControlLightColor"] = Color.FromRgb(0x30, 0x30, 0x30);
            }
            else
            {
                Weather.DataContext = new
                {
                    InputBack = Brushes.Black,
                    ListBack = Brushes.White,
                    Forecast = Colors.Black,
                    ListText = Colors.Blue,
                };
                Resources["ControlLightColor"] = Colors.White;
            }
        }

        private void SettingDlg_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remembered for the next dialog instance. The input method is also turned off so it
            // does not stay on after the window goes away.
            s_nTab = tabControl1.SelectedIndex;
            InputMethod.Current.ImeState = InputMethodState.Off;
        }
        //
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Posts SC_MOVE as a system command, which starts the window's own move mode as the
            // system menu's Move item does.
            ControlLibrary.Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, (IntPtr)Win32API.SC_MOVE, IntPtr.Zero);
        }
        //
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }
        //
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        // 表示位置調整
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-0, 0), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }
        //
        private void ShowContextMenu()
        {
            if (SystemMenu == null)
                return;
            // Custom placement makes WPF call placePopup with the window as target.
            SystemMenu.Placement = PlacementMode.Custom;
            SystemMenu.CustomPopupPlacementCallback = placePopup;
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+Space arrives as a system key, so SystemKey is checked instead of Key. Showing
            // the custom menu and handling the key stops the standard system menu from opening.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Space))
            {
                ShowContextMenu();
                e.Handled = true;
            }
            else // 色テーブル作成用 16進コード取得
            {
                // T opens the colour-code popup only while tabItem2 is selected; other keys go to
                // the base class.
                if (Key.T == e.Key && tabItem2 == tabControl1.SelectedItem)
                {
                    popupTipColor.IsOpen = true;
                    e.Handled = true;
                }
                else
                    base.OnKeyDown(e);
            }
        }
        //
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Win32API.SystemMenu may call ShowContextMenu and set handled for system-menu
            // messages.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            // When CheckTheme reports a theme change, the weather colours are refreshed and the
            // message is marked handled.
            if (_Theme.CheckTheme(this, msg, lParam, true))
            {
                ChangeTheme(_Theme.DarkMode);
                handled = true;
            }
            // Always returns zero; whether the message was consumed is reported only through
            // handled.
            return IntPtr.Zero;
        }
        // スタートアップ登録・解除
        public static void StartupShortcut(bool fDel)
        {
            if(fDel)
            {
                if (File.Exists(App.StartupFile))
                {
                    try
                    {
                        File.Delete(App.StartupFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                ShortCut.Param param = new ShortCut.Param() { description = App.Title };
                // A store app is started through cmd.exe with the protocol argument instead of its
                // own path, and gets the module icon.
                if (App.StoreApp)
                {
                    param.targetPath = "cmd.exe";
                    param.arguments = "/c start flipcalendar-args:";
                    param.iconpath = App.ModuleIcon;
                    param.style = 7;
                }
                ShortCut.Create(App.StartupFile, param);
            }
        }
        // ズーム On
        private void checkZoomng_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if IsChecked is null; the checkbox is expected to be two-state.
            bool zoomng = (bool)checkZoomng.IsChecked;
            labSize.IsEnabled = sliderDisp.IsEnabled = zoomng;
        }
        // ホリディ切り替え
        private void labelSund_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click switches the Sunday combo between editing the Sunday colour and the
            // holiday colour. The label text and combo selection change to match, while
            // PreviewColor writes the combo value into whichever field is current.
            _Holiday = !_Holiday;
            labelSund.Content = _Holiday ? "祝日" : "日曜";
            App.ColorComboBox(comboSund, _Holiday ? _clrHoliday : _clrSunday, false);
        }
        //
        private void button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // When the paged view is showing, its text is gathered first so edits made there are
            // saved.
            if(msgText.Visibility != Visibility.Visible)
            {
                msgText.Text = msgData.getTextData();
            }
            // Line breaks are removed and trailing whitespace trimmed before saving.
            Properties.Settings.Default.Message = msgText.Text.Replace("\r", "").Replace("\n", "").TrimEnd();
            //
            Properties.Settings.Default.SecDisplay = (bool)checkBox_Sec.IsChecked;
            Properties.Settings.Default.OverDays = (bool)checkBox_Day.IsChecked;
            // Rounds the slider value to the nearest integer: 2.5 becomes 3.0 and truncates to 3,
            // while 2.4 becomes 2.9 and truncates to 2.
            Properties.Settings.Default.DispRate = (int)(sliderDisp.Value + 0.5);
            Properties.Settings.Default.DispAngle = (bool)checkRotate.IsChecked;
            Properties.Settings.Default.DispZoom = (bool)checkZoomng.IsChecked;
            //
            Properties.Settings.Default.Voice = App.VTalk.Talk;
            Properties.Settings.Default.Talker = App.VTalk.AvatorNo;
            Properties.Settings.Default.Listen = ((MicMode)Message.DataContext).Listen;

            // Turning rotation off also resets the stored angle to 0.
            if (!Properties.Settings.Default.DispAngle)
                Properties.Settings.Default.Angle = 0;
            //
            Properties.Settings.Default.TextColor = _clrTextColor;
            Properties.Settings.Default.BackColor = _clrBackColor;
            Properties.Settings.Default.Othersday = _clrOthersday;
            Properties.Settings.Default.MemoMark = _clrMemoMark;
            Properties.Settings.Default.Saturday = _clrSaturday;
            Properties.Settings.Default.Sunday   = _clrSunday;
            Properties.Settings.Default.Holiday  = _clrHoliday;
            Properties.Settings.Default.Today    = _clrToday;
            Properties.Settings.Default.Outline  = _clrOutline;
            Properties.Settings.Default.StartWeek = _nStartWeek;
            //
            int nYear;
            // The year text must be a plain number from 1 to 9999 by now; era forms are converted
            // earlier by CheckYear. On failure the dialog stays open on the first tab, but the
            // values assigned above remain in Properties.Settings.Default.
            if (!int.TryParse(textYear.Text, out nYear) || nYear < 1 || (9999 < nYear))
            {
                MsgBox.Show(this, "年の指定が誤りです。", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning, new Rect());
                tabControl1.SelectedIndex = 0;
                textYear.Focus();
                return;
            }
            int nMonth = decimal.ToInt32(textMonth.MyValue);
            Year = nYear;
            Month = nMonth;
            // An unchecked box deletes the shortcut and a checked one creates it.
            StartupShortcut(checkStart.IsChecked == false);
            //
            if (weekplan.Update())
                MemoUpdate = true;
            if (monthplan.Update())
                MemoUpdate = true;
            //
            Properties.Settings.Default.Rokuyou1 = _clrRokuyou1;
            Properties.Settings.Default.Rokuyou2 = _clrRokuyou2;
            Properties.Settings.Default.Rokuyou3 = _clrRokuyou3;
            Properties.Settings.Default.Rokuyou4 = _clrRokuyou4;
            Properties.Settings.Default.Rokuyou5 = _clrRokuyou5;
            Properties.Settings.Default.Rokuyou6 = _clrRokuyou6;
            //
            Properties.Settings.Default.Rokuyou = (bool)checkRokuyou.IsChecked;
            //
            Properties.Settings.Default.LocalCode = _weather.Code;
            Properties.Settings.Default.CityNo = _weather.Index;
            App.Weather.Copy(_weather);
            //
            Properties.Settings.Default.FontName = _strFontName;
            Properties.Settings.Default.Boundary = _Boundary;
            //
            Properties.Settings.Default.HeadTip = tipData.cHeadTip;
            Properties.Settings.Default.TextTip = tipData.cTextTip;
            Properties.Settings.Default.BackTip = tipData.cBackTip;
            //
            DialogResult = true;
        }
        //
        private void ComboBox_LoadedWeek(object sender, RoutedEventArgs e)
        {
            var box = sender as ComboBox;
            if (box == null)
                return;
            box.ItemsSource = App.Weeks;
            // The modulo keeps a stored value of 7 or more within the seven entries, for example 8
            // becomes 1.
            box.SelectedIndex = (_nStartWeek % 7);
        }
        private void ComboWeek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
            // Only changes made while the drop-down is open count. The SelectedIndex set when the
            // combo loads is ignored. Array.IndexOf returns -1 if the item is not found.
            if (box.IsDropDownOpen == false)
                return;
            string strWeek = box.SelectedItem as string;
            _nStartWeek = Array.IndexOf(App.Weeks, strWeek);
        }
        //
        private void ColorBox_LoadedText(object sender, RoutedEventArgs e)
        {
            // Shared Loaded handler: it finds which colour combo fired by reference and fills it
            // with the matching working colour. The back-colour combo is the only one called with
            // true as the third argument.
            var box = sender as ComboBox;
            if (box == null)
                return;
            if (comboText == box)
                App.ColorComboBox(box, _clrTextColor, false);
            if (comboBack == box)
                App.ColorComboBox(box, _clrBackColor, true);
            if (comboOthe == box)
                App.ColorComboBox(box, _clrOthersday, false);
            if (comboMark == box)
                App.ColorComboBox(box, _clrMemoMark, false);
            if (comboSatd == box)
                App.ColorComboBox(box, _clrSaturday, false);
            if (comboSund == box)
                App.ColorComboBox(box, _clrSunday, false);
            if (comboTody == box)
                App.ColorComboBox(box, _clrToday, false);
            if (comboWaku == box)
                App.ColorComboBox(box, _clrOutline, false);
        }
        //
        private void ColorBox_LoadedRokuyou(object sender, RoutedEventArgs e)
        {
            // Same pattern for the six rokuyou combos, each filled from its own working colour
            // field.
            var box = sender as ComboBox;
            if (box == null)
                return;
            if (comboR1 == box)
                App.ColorComboBox(box, _clrRokuyou1, false);
            if (comboR2 == box)
                App.ColorComboBox(box, _clrRokuyou2, false);
            if (comboR3 == box)
                App.ColorComboBox(box, _clrRokuyou3, false);
            if (comboR4 == box)
                App.ColorComboBox(box, _clrRokuyou4, false);
            if (comboR5 == box)
                App.ColorComboBox(box, _clrRokuyou5, false);
            if (comboR6 == box)
                App.ColorComboBox(box, _clrRokuyou6, false);
        }
        //
        private void TabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes until loading is complete.
            if (!_bLoadend) return;
            InputMethod.Current.ImeState = InputMethodState.Off;
            //
            switch (tabControl1.SelectedIndex)
            {
                case 1:
                    PreviewColor();
                    break;
                case 5:
                    PreviewRokuyou();
                    break;
                case 6:
                    _list1.ScrollIntoView(_list1.SelectedItem);
                    _list2.ScrollIntoView(_list2.SelectedItem);
                    break;
            }
        }
        // メモリスト追加・消去
        private void btnMemo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the memo list dialog over this window. Confirming marks memos as changed
                // and re-checks whether any remain. Any exception from the dialog is ignored.
                MemoListDlg dialog = new MemoListDlg();
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.Owner = GetWindow(this);
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    MemoUpdate = true;
                    btnMemo.IsEnabled = (0 < App.MemoList.Count);
                }
            }
            catch
            {
            }
        }
        // フォント設定
        private void btnFont_Click(object sender, RoutedEventArgs e)
        {
            // Builds a sample day for the font dialog. The static FlipWeek colours are the
            // defaults, and the current combo selections replace them where one exists.
            Color crf1 = FlipWeek.s_nTextColor;
            Color crf2 = FlipWeek.s_nBackColor;
            Color crf3 = FlipWeek.s_nOutline;
            Color crf4 = FlipWeek.s_nRokuy1;
            string sekki;
            // Gets today's rokuyou name and solar term. A name that matches one of the five
            // literals picks comboR2 to comboR6, in the same order PreviewRokuyou uses; any other
            // name keeps comboR1.
            string rokuyou = App.Roku24.get(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, out sekki);
            ComboBox box_r = comboR1;
            if ("赤口" == rokuyou) { box_r = comboR2; }
            if ("先勝" == rokuyou) { box_r = comboR3; }
            if ("友引" == rokuyou) { box_r = comboR4; }
            if ("先負" == rokuyou) { box_r = comboR5; }
            if ("仏滅" == rokuyou) { box_r = comboR6; }
            ColorData color1 = comboText.SelectedItem as ColorData;
            ColorData color2 = comboBack.SelectedItem as ColorData;
            ColorData color3 = comboWaku.SelectedItem as ColorData;
            ColorData color4 = box_r.SelectedItem as ColorData;
            if (color1 != null)
                crf1 = color1.Code;
            if (color2 != null)
                crf2 = color2.Code;
            if (color3 != null)
                crf3 = color3.Code;
            if (color4 != null)
                crf4 = color4.Code;

            DayInfo dayInfo = new DayInfo()
            {
                day = DateTime.Today.Day.ToString(),
                text = crf1,
                back = crf2,
                waku = crf3,
                roku = crf4,
                rokuyou = rokuyou,
                sekki = sekki,
            };
            var dialog = new SelectFontDlg();
            dialog.dayInfo = dayInfo;
            dialog.fontName = this._strFontName;
            dialog.Boundary = this._Boundary;
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The colour previews are rebuilt after OK, because setToolTip draws with both
            // the font and the boundary setting.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                this._strFontName = dialog.fontName;
                this._Boundary = dialog.Boundary;
                // The colour previews are rebuilt after OK because setToolTip draws with both the
                // font and the boundary setting.
                PreviewColor();
            }
        }
        // ツールチップ用メッセージ編集可否
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Switches between the free text editor and the paged view. Going to pages re-splits
            // the edited text. Going back joins the pages into the editor text.
            if(msgText.IsVisible)
            {
                msgData.setTextData(msgText.Text, pageLbel, buttonUp, buttonDn);
                //
                msgText.Visibility = Visibility.Hidden;
                msgData.Visibility = Visibility.Visible;
                //
                buttonUp.Visibility = Visibility.Visible;
                buttonDn.Visibility = Visibility.Visible;
                pageLbel.Visibility = Visibility.Visible;
            }
            else
            {
                msgText.Text = msgData.getTextData();
                //
                msgText.Visibility = Visibility.Visible;
                msgData.Visibility = Visibility.Hidden;
                //
                buttonUp.Visibility = Visibility.Hidden;
                buttonDn.Visibility = Visibility.Hidden;
                pageLbel.Visibility = Visibility.Hidden;
            }
        }
        //
        private void buttonUp_Click(object sender, RoutedEventArgs e)
        {
            msgData.Up(pageLbel, buttonUp, buttonDn);
        }
        //
        private void buttonDn_Click(object sender, RoutedEventArgs e)
        {
            msgData.Dn(pageLbel, buttonUp, buttonDn);
        }
        //
        private void btnSpeek_Click(object sender, RoutedEventArgs e)
        {
            // Changes App.VTalk at once. Closing restores the value from the constructor unless OK
            // was pressed.
            App.VTalk.Talk = !App.VTalk.Talk;
            SpeekStyle();
        }
        //
        private void SpeekStyle()
        {
            App.VTalk.SetVoiceTip(btnSpeek, App.vTalkList);
            // The mute icon follows the talk flag, and the test-voice button is enabled only while
            // talk is on.
            speek.Source = FindResource(App.VTalk.Talk ? "MutedOff" : "MutedOn") as BitmapImage;
            btnVoice.IsEnabled = App.VTalk.Talk;
        }
        //
        private void btnVoice_Click(object sender, RoutedEventArgs e)
        {
            // Forces talking on just for this event so the text is spoken, then restores the
            // previous flag. The editor text is used when visible, otherwise the current page.
            var pVoice = App.VTalk.Talk;
            App.VTalk.Talk = true;
            EventTalking?.Invoke(this, new TalkingArgs(msgText.IsVisible ? msgText.Text : msgData.getPageText()));
            App.VTalk.Talk = pVoice;
        }
        //
        private void LisenStyle()
        {
            // The tooltip text and microphone icon both follow the MicMode flag.
            bool bOn = ((MicMode)Message.DataContext).Listen;
            ToolTip toolTip = new ToolTip();
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            toolTip.Content = (bOn) ? "マイク:On" : "マイク:Off";
            btnLisen.ToolTip = toolTip;
            //
            lisen.Source = FindResource(bOn ? "MicOn" : "MicOff") as BitmapImage;
        }
        //
        private void btnLisen_Click(object sender, RoutedEventArgs e)
        {
            var mode = (MicMode)Message.DataContext;
            // Toggles the flag through the property; it is saved only on OK.
            mode.Listen = !mode.Listen;
            LisenStyle();
        }
        //
        private ToolTip setToolTip(ColorData text, ColorData back, ColorData waku, ColorData mark = null, ColorData roku = null, string name = "")
        {
            var forecolor = Colors.AliceBlue;
            var backcolor = Colors.AliceBlue;
            var outline = Colors.AliceBlue;
            //
            if (text != null)
                forecolor = text.Code;
            if (back != null)
                backcolor = back.Code;
            if (waku != null)
                outline = waku.Code;
            //
            StackPanel content = new StackPanel();
            content.Orientation = Orientation.Horizontal;
            ToolTip toolTip = new ToolTip() { Placement = System.Windows.Controls.Primitives.PlacementMode.Center, PlacementTarget = this };
            Flipper flipper = new Flipper() 
            {  
                 Text1 = "★"
                ,Text2 = "★"
                ,FlipSize = 0.6
            };
            DayInfo dayInfo = new DayInfo();
            if (mark != null)
            {
                flipper.Memo = true;
                dayInfo.mark = mark.Code;
            }
            content.Children.Add(flipper);
            dayInfo.day = DateTime.Today.Day.ToString();
            dayInfo.text = forecolor;
            dayInfo.back = backcolor;
            dayInfo.waku = outline;
            if (roku != null)
            {
                dayInfo.roku = roku.Code;
                dayInfo.rokuyou = name;
                flipper.ChangeDisplay(false, flipper.FlipSize);
            }
            flipper.SetFont(_strFontName);
            flipper.BoundType(_Boundary);
            flipper.Flip(dayInfo, 0);
            MsgBox.SetCornerTip(toolTip, content, Colors.Transparent);
            return toolTip;
        }
        //
        private void cmbBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
            // Ignores changes that happen while the drop-down is closed, such as selections set in
            // code. It refreshes the affected previews and shows the preview for the label next to
            // the changed combo.
            if (box.IsDropDownOpen == false)
                return;
            PreviewColor(box);
            if (comboText == box)
                showToolTip(labelText);
            if (comboBack == box)
                showToolTip(labelBack);
            if (comboOthe == box)
                showToolTip(labelOthe);
            if (comboMark == box)
                showToolTip(labelMark);
            if (comboSatd == box)
                showToolTip(labelSatd);
            if (comboSund == box)
                showToolTip(labelSund);
            if (comboTody == box)
                showToolTip(labelTody);
            if (comboWaku == box)
                showToolTip(labelWaku);
        }
        // 色確認
        private void PreviewColor(ComboBox box = null)
        {
            var color1 = comboText.SelectedItem as ColorData;
            var color2 = comboBack.SelectedItem as ColorData;
            var color3 = comboOthe.SelectedItem as ColorData;
            var color4 = comboMark.SelectedItem as ColorData;
            var color5 = comboSatd.SelectedItem as ColorData;
            var color6 = comboSund.SelectedItem as ColorData;
            var color7 = comboTody.SelectedItem as ColorData;
            var color8 = comboWaku.SelectedItem as ColorData;
            if (color1 == null || color2 == null || color3 == null || color4 == null || color5 == null || color6 == null || color7 == null || color8 == null)
                return;
            //
            _clrTextColor = color1.Code;
            _clrBackColor = color2.Code;
            _clrOthersday = color3.Code;
            _clrMemoMark = color4.Code;
            _clrSaturday = color5.Code;
            _clrToday = color7.Code;
            _clrOutline = color8.Code;
            if (_Holiday)
                _clrHoliday = color6.Code;
            else
                _clrSunday = color6.Code;
            //
            if(box == null)
            {
                labelText.ToolTip = setToolTip(color1, color2, color8);
                labelBack.ToolTip = setToolTip(color1, color2, color8);
                labelOthe.ToolTip = setToolTip(color3, color2, color8);
                labelMark.ToolTip = setToolTip(color1, color2, color8, color4);
                labelSatd.ToolTip = setToolTip(color5, color2, color8);
                labelSund.ToolTip = setToolTip(color6, color2, color8);
                labelTody.ToolTip = setToolTip(color1, color7, color8);
                labelWaku.ToolTip = setToolTip(color1, color2, color8);
                return;
            }
            // Text colour is used by every preview that takes color1 as foreground. The Others,
            // Saturday and Sunday previews use their own colours, so they are left alone.
            if (comboText == box)
            {
                labelText.ToolTip = setToolTip(color1, color2, color8);
                labelBack.ToolTip = setToolTip(color1, color2, color8);
                labelMark.ToolTip = setToolTip(color1, color2, color8, color4);
                labelTody.ToolTip = setToolTip(color1, color7, color8);
                labelWaku.ToolTip = setToolTip(color1, color2, color8);
            }
            // Background colour feeds all previews except Today's, which uses color7 as its
            // background.
            if (comboBack == box)
            {
                labelText.ToolTip = setToolTip(color1, color2, color8);
                labelBack.ToolTip = setToolTip(color1, color2, color8);
                labelOthe.ToolTip = setToolTip(color3, color2, color8);
                labelMark.ToolTip = setToolTip(color1, color2, color8, color4);
                labelSatd.ToolTip = setToolTip(color5, color2, color8);
                labelSund.ToolTip = setToolTip(color6, color2, color8);
                labelWaku.ToolTip = setToolTip(color1, color2, color8);
            }
            if (comboOthe == box)
            {
                labelOthe.ToolTip = setToolTip(color3, color2, color8);
            }
            if (comboMark == box)
            {
                labelMark.ToolTip = setToolTip(color1, color2, color8, color4);
            }
            if (comboSatd == box)
            {
                labelSatd.ToolTip = setToolTip(color5, color2, color8);
            }
            if (comboSund == box)
            {
                labelSund.ToolTip = setToolTip(color6, color2, color8);
            }
            if (comboTody == box)
            {
                labelTody.ToolTip = setToolTip(color1, color7, color8);
            }
            // The outline colour is part of all eight previews, so all are rebuilt.
            if (comboWaku == box)
            {
                labelText.ToolTip = setToolTip(color1, color2, color8);
                labelBack.ToolTip = setToolTip(color1, color2, color8);
                labelOthe.ToolTip = setToolTip(color3, color2, color8);
                labelMark.ToolTip = setToolTip(color1, color2, color8, color4);
                labelSatd.ToolTip = setToolTip(color5, color2, color8);
                labelSund.ToolTip = setToolTip(color6, color2, color8);
                labelTody.ToolTip = setToolTip(color1, color7, color8);
                labelWaku.ToolTip = setToolTip(color1, color2, color8);
            }
        }
        //
        private void cmb6Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same drop-down check as cmbBox_SelectionChanged, for the rokuyou combos.
            var box = sender as ComboBox;
            if (box.IsDropDownOpen == false)
                return;
            PreviewRokuyou(box);
            if (comboR1 == box)
                showToolTip(labelRokuyou1);
            if (comboR2 == box)
                showToolTip(labelRokuyou2);
            if (comboR3 == box)
                showToolTip(labelRokuyou3);
            if (comboR4 == box)
                showToolTip(labelRokuyou4);
            if (comboR5 == box)
                showToolTip(labelRokuyou5);
            if (comboR6 == box)
                showToolTip(labelRokuyou6);
        }
        // 色確認
        private void PreviewRokuyou(ComboBox box = null)
        {
            var color1 = comboText.SelectedItem as ColorData;
            var color2 = comboBack.SelectedItem as ColorData;
            var color3 = comboWaku.SelectedItem as ColorData;
            var color4 = comboR1.SelectedItem as ColorData;
            var color5 = comboR2.SelectedItem as ColorData;
            var color6 = comboR3.SelectedItem as ColorData;
            var color7 = comboR4.SelectedItem as ColorData;
            var color8 = comboR5.SelectedItem as ColorData;
            var color9 = comboR6.SelectedItem as ColorData;
            if (color1 == null || color2 == null || color3 == null || color4 == null || color5 == null || color6 == null || color7 == null || color8 == null || color9 == null)
                return;
            //
            _clrRokuyou1 = color4.Code;
            _clrRokuyou2 = color5.Code;
            _clrRokuyou3 = color6.Code;
            _clrRokuyou4 = color7.Code;
            _clrRokuyou5 = color8.Code;
            _clrRokuyou6 = color9.Code;
            //
            if(box == null)
            {
                labelRokuyou1.ToolTip = setToolTip(color1, color2, color3, null, color4, "大安");
                labelRokuyou2.ToolTip = setToolTip(color1, color2, color3, null, color5, "赤口");
                labelRokuyou3.ToolTip = setToolTip(color1, color2, color3, null, color6, "先勝");
                labelRokuyou4.ToolTip = setToolTip(color1, color2, color3, null, color7, "友引");
                labelRokuyou5.ToolTip = setToolTip(color1, color2, color3, null, color8, "先負");
                labelRokuyou6.ToolTip = setToolTip(color1, color2, color3, null, color9, "仏滅");
                return;
            }
            if (comboR1 == box)
            {
                labelRokuyou1.ToolTip = setToolTip(color1, color2, color3, null, color4, "大安");
            }
            if (comboR2 == box)
            {
                labelRokuyou2.ToolTip = setToolTip(color1, color2, color3, null, color5, "赤口");
            }
            if (comboR3 == box)
            {
                labelRokuyou3.ToolTip = setToolTip(color1, color2, color3, null, color6, "先勝");
            }
            if (comboR4 == box)
            {
                labelRokuyou4.ToolTip = setToolTip(color1, color2, color3, null, color7, "友引");
            }
            if (comboR5 == box)
            {
                labelRokuyou5.ToolTip = setToolTip(color1, color2, color3, null, color8, "先負");
            }
            if (comboR6 == box)
            {
                labelRokuyou6.ToolTip = setToolTip(color1, color2, color3, null, color9, "仏滅");
            }
        }
        //
        private void list1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_bLoadend) return;
            if (0 <= _list1.SelectedIndex)
            {
                // Only the first selected place is handled; the loop breaks after it. The city
                // list is cleared first. If GetCityList fails the method returns, leaving _list2
                // empty and _weather.Index unchanged.
                foreach(LocalCode place in(sender as ListBox).SelectedItems)
                {
                    _list2.Items.Clear();
                    if (!_weather.GetCityList(place.Code))
                        return;
                    foreach (var city in _weather.CityList)
                    {
                        _list2.Items.Add(new LocalCode() { Title = city.city, Code = city.url });
                    }
                    // Selecting the first city raises list2_SelectionChanged, which fetches that
                    // city's data.
                    _list2.SelectedIndex = _weather.Index = 0;
                    _list2.ScrollIntoView(_list2.SelectedItem);
                    break;
                }
            }
        }
        //
        private async void list2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_bLoadend) return;
            // Fetches data for the chosen city. HomeURL is set after the await, from the same
            // index in the city list.
            int no = _list2.SelectedIndex;
            if (no < 0)
                return;
            await _weather.GetData(no);
            _weather.HomeURL = _weather.CityList[no].url;

        }
        // ツールチップ
        private void showToolTip(Label label)
        {
            if (label == null)
                return;
            // Does nothing for a null label or a label without a ToolTip.
            ToolTip toolTip = label.ToolTip as ToolTip;
            if (toolTip == null)
                return;
            // Moves the tooltip onto the label, opens it, and closes it again after 2000 ms
            // through the dispatcher.
            toolTip.PlacementTarget = label;
            toolTip.IsOpen = true;
            this.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(2000);
                toolTip.IsOpen = false;
            });
        }
        //
        private void label_TouchUp(object sender, TouchEventArgs e)
        {
            // Touch input has no hover, so touching a label opens its preview explicitly.
            var label = sender as Label;
            showToolTip(label);
        }
        // 
        private void textYear_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tabControl1.SelectedIndex != 0) // 走行ごとにセットされるため、初期表示時は抑止する
                return;
            // On failure focus returns to the year box, so the user cannot leave the first tab's
            // year field with invalid text.
            if (!CheckYear())
                textYear.Focus();
        }
        //
        private bool CheckYear()
        {
            string strYear = textYear.Text;
            if (string.IsNullOrEmpty(strYear))
            {
                MsgBox.Show(this, "年を指定してください。", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning, new Rect());
                return false;
            }
            // Each era letter is looked up case-insensitively in the original text. When found,
            // everything up to and including the letter is removed.
            int nMeiji = strYear.IndexOf("M", StringComparison.OrdinalIgnoreCase);
            int nTaisho = strYear.IndexOf("T", StringComparison.OrdinalIgnoreCase);
            int nSyowa = strYear.IndexOf("S", StringComparison.OrdinalIgnoreCase);
            int nHeisei = strYear.IndexOf("H", StringComparison.OrdinalIgnoreCase);
            int nReiwa = strYear.IndexOf("R", StringComparison.OrdinalIgnoreCase);
            if (0 <= nMeiji)
                strYear = strYear.Substring(nMeiji + 1);
            if (0 <= nTaisho)
                strYear = strYear.Substring(nTaisho + 1);
            if (0 <= nSyowa)
                strYear = strYear.Substring(nSyowa + 1);
            if (0 <= nHeisei)
                strYear = strYear.Substring(nHeisei + 1);
            if (0 <= nReiwa)
                strYear = strYear.Substring(nReiwa + 1);

            // A sign splits the text into a base part and a delta. Text with both "+" and "-" is
            // rejected. With no sign the delta is "0". int.TryParse accepts the leading sign, so
            // "+1" becomes 1 and "-2" becomes -2.
            int nPlus = strYear.IndexOf('+');
            int nMinu = strYear.IndexOf('-');
            int nWave = Math.Max(nPlus, nMinu);
            string strNum = (nWave < 0) ? "0" : strYear.Substring(nWave);
            int nDelta;
            if(0 <= nPlus && 0 <= nMinu || !int.TryParse(strNum, out nDelta))
            {
                MsgBox.Show(this, "年の増減が誤りです。", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning, new Rect());
                return false;
            }

            // A sign at position 0 means there is no base year, so the last accepted Year is used.
            // Example: "+1" with Year 2021 gives 2021 + 1 = 2022.
            if (nWave == 0)
                strYear = $"{Year}";
            // Example: "2020-2" has the sign at 4, so the base is "2020" and the delta -2, giving
            // 2018.
            if (0 < nWave)
                strYear = strYear.Substring(0, nWave);
            int nYear;
            if (!int.TryParse(strYear, out nYear))
            {
                MsgBox.Show(this, "年の指定が誤りです。", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning, new Rect());
                return false;
            }
            // Era years are turned into Western years by adding an offset. Example: "H31" leaves
            // "31", and 31 + 1988 = 2019. With "R3+1" the text becomes "3+1", so 3 + 2018 + 1 =
            // 2022.
            if (0 <= nMeiji)
                nYear += 1867;
            if (0 <= nTaisho)
                nYear += 1911;
            if (0 <= nSyowa)
                nYear += 1925;
            if (0 <= nHeisei)
                nYear += 1988;
            if (0 <= nReiwa)
                nYear += 2018;
            nYear += nDelta;
            textYear.Text = $"{nYear}";
            return true;
        }
    }
}
