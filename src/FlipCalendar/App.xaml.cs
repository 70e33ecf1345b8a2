/*
 * Starts the calendar application and holds the state its windows share. OnStartup runs in a fixed
 * order: it sets DPI awareness, resolves the work folder and whether this is a store install, and
 * stops if CheckCurrent fails. It then loads the color lists, settings, notes and weather, and
 * sets up speech if available. Next it reads the command line, opens either the main or the sub
 * window, and builds the tray icon. Dates travel as year*10000+month*100+day numbers. These key
 * the memo, week and month lists that GetMemoData merges and SaveNotes/LoadNotes keep in an XML
 * file. NotifyUpdate, setNotify and Notify turn a day's memo into timed balloon tips.
 */
using ControlLibrary;
using FlipCtrl;
using NotifyIconMsg;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Win32API = ControlLibrary.Win32API;
namespace FlipCalendar
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// CheckCurrent on this object decides whether startup continues, and OnExit closes it.
        /// </summary>
        CurrentApp _currentApp = new();
        /// <summary>
        /// Receives the shown window's handle under the same name passed to CheckCurrent, and is
        /// closed in OnExit.
        /// </summary>
        MMFData _winHandle = new();
        private const string _Title = "ぱたぱたカレンダー";
        public static string Title { get { return _Title; } }
        /// <summary>
        /// Prefix handed to Libs.ArgumentSplit together with the startup arguments.
        /// </summary>
        public const string ArgsURL = "flipcalendar-args:";

        /// <summary>
        /// Empty until OnStartup sets it, so ModuleIcon and the note file path only point into the
        /// work folder after startup has run.
        /// </summary>
        public static string WorkPath { get; private set; } = String.Empty;

        /// <summary>
        /// Filled by LoadNotes and MemoAdd, written by SaveNotes, and queried by GetMemoData and
        /// MemoSearch.
        /// </summary>
        public static List<MemoData> MemoList { get; private set; } = new();
        public static List<WeekData> WeekList { get; private set; } = new();
        public static List<MonthData> MonthList { get; private set; } = new();

        public static Rokuyou Roku24 { get; private set; } = new();
        /// <summary>
        /// Still null here. AboutDlg reads _Transl.X and _Transl.Y in main-window mode, so _Transl
        /// must be assigned before that dialog is opened.
        /// </summary>
        public static RotateTransform _Rotate = null;
        public static ScaleTransform _Scale = null;
        public static TranslateTransform _Transl = null;

        public static VoiceManager VListen { get; private set; } = new();
        public static SapiTalk VTalk { get; private set; } = new();
        /// <summary>
        /// Becomes true in OnStartup only when VTalk is enabled and Talkers returns at least one
        /// entry. Voice, Speaking and Listening do nothing while it is false.
        /// </summary>
        public static bool VoiceSupport { get; private set; } = false;
        /// <summary>
        /// Starts from the SubWindow setting, and a later /sub or /main argument overrides it.
        /// </summary>
        public static bool SubWinType { get; private set; } = false;
        public static bool StoreApp { get; private set; } = false;
        /// <summary>
        /// Set by MemoAdd and cleared only by a SaveNotes call that succeeds. SaveNotes writes
        /// nothing while it is false.
        /// </summary>
        public static bool MemoUpdate { get; set; } = false;

        /// <summary>
        /// Added to the weekday index in GetMemoData, modulo 7, before week entries are matched.
        /// </summary>
        public static int StartWeek { get; set; } = 0;
        public static string[] Weeks { get; private set; } = new string[] { "日曜日", "月曜日", "火曜日", "水曜日", "木曜日", "金曜日", "土曜日" };
        /// <summary>
        /// These phrases are the recognizer vocabulary that OnStartup maps to command numbers for
        /// OnCommand.
        /// </summary>
        private const string dayWeather0 = "今日の天気";
        private const string dayWeather1 = "明日の天気";
        private const string dayWeather2 = "明後日の天気";
        private const string thisTime = "何時";
        private const string weatherOn = "天気";
        private const string weatherOff = "天気オフ";
        private const string thisMonth = "今月";
        private const string befoMonth1 = "前月";
        private const string befoMonth2 = "先月";
        private const string nextMonth = "来月";
        private const string thisYear = "今年";
        private const string befoYear1 = "前年";
        private const string befoYear2 = "去年";
        private const string befoYear3 = "昨年";
        private const string nextYear = "来年";
        private const string dispCommd = "ぱたぱた";
        private const string closeCommd = "終了";

        public static WeatherData Weather { get; private set; } = new WeatherData();
        public static WeatherWindow Weather6 { get; private set; } = new();

        /// <summary>
        /// Name of the note file in WorkPath. The startup shortcut and icon names are made from it
        /// by swapping the extension.
        /// </summary>
        private const string _strFileName = "FlipCalendar.xml";
        private const string _moduleIcon = "pack://application:,,,/Resources/FlipCalendar.ico";
        /// <summary>
        /// Startup folder plus FlipCalendar.lnk.
        /// </summary>
        public static string StartupFile { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), _strFileName.Replace(".xml", ".lnk")); } }
        public static string ModuleIcon { get { return System.IO.Path.Combine(WorkPath, _strFileName.Replace(".xml", ".ico")); } }
        /// <summary>
        /// Stays null unless VTalk.Enable is true at startup.
        /// </summary>
        public static Dictionary<int, SapiTalk.TalkInfo> vTalkList { get; private set; }

        /// <summary>
        /// Width and height of the rectangle AboutDlg passes in main-window mode.
        /// </summary>
        public const int CALENDAR_WIDTH = 770;
        public const int CALENDAR_HEIGHT = 762;

        /// <summary>
        /// Static, while the message paired with it is per instance. new(0) is the "nothing
        /// scheduled" value that ResetNotify restores.
        /// </summary>
        private static DateTime _NotifyTime = new(0);
        private string _NotifyMsg;
        private NotifyIconEx _notify;
        private List<iCalendar.Data> _vList = new();
        /// <summary>
        /// Minutes before an event's start that its tip becomes due. It defaults to 15 and can be
        /// replaced by the number after /alarm.
        /// </summary>
        private int _AlarmMinutes = 15;

        /// <summary>
        /// True only when a time has been set and has passed. The reset value new(0) has year 1, so
        /// it never qualifies. Example: an event at 10:00 with 15 alarm minutes sets 9:45, and this
        /// becomes true from 9:45 on.
        /// </summary>
        public static bool NotifyTime { get { return 1958 < _NotifyTime.Year && _NotifyTime < DateTime.Now; } }

        #region Scale
        private const double MinimumScaleFactor = 0.2;
        private const double MaximumScaleFactor = 1.5;
        private const double DefaultRate = 0.6;
        private const double ZoomingPitch = 0.02;
        /// <summary>
        /// Inclusive range test, so 0.2 and 1.5 themselves are accepted.
        /// </summary>
        public static bool scaleCheck(double scale)
        {
            return MinimumScaleFactor <= scale && scale <= MaximumScaleFactor;
        }
        /// <summary>
        /// A reset gives 0.6. Otherwise scale moves by 0.02 and is written back only when the
        /// result stays in range. Example: 1.49 up gives 1.51, which is rejected, so scale stays
        /// 1.49 and false is returned.
        /// </summary>
        public static bool scaleCheck(bool up, ref double scale, UIElement elm, bool reset)
        {
            // When zoom is off in settings, a tip is shown and scale is left unchanged.
            if (!FlipCalendar.Properties.Settings.Default.DispZoom)
            {
                MsgBox.PopupTip(elm, "拡大・縮小は無効です");
                return false;
            }

            double dwk = reset ? DefaultRate : up ? scale + ZoomingPitch : scale - ZoomingPitch;
            if (scaleCheck(dwk) == true) { scale = dwk; return true; }

            return false;
        }
        public static bool angleCheck(bool rev, ref double angle, UIElement elm)
        {
            if (!FlipCalendar.Properties.Settings.Default.DispAngle)
            {
                MsgBox.PopupTip(elm, "回転は無効です");
                return false;
            }

            // One degree per call. C# % keeps the sign, so the angle stays between -359 and 359.
            // Example: -359 reversed gives -360, and % turns that into 0.
            angle += rev ? -1 : 1;
            angle = angle % 360;
            return true;
        }
        #endregion

        #region 初期化
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before base.OnStartup and before any window exists, so every window opened
            // later uses per-monitor DPI.
            Win32API.SetProcessDpiAwarenessContext(Win32API.DpiAwarenessContext.PER_MONITOR_AWARE_V2);
            base.OnStartup(e);

            // The out path from this check is what WorkPath is resolved from on the next line.
            StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0], "STORE_PACKAGE_ID_PLACEHOLDER",
                                            out string path);
            WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), path);

            // On failure, Shutdown is followed by a return, so nothing below runs. OnExit still
            // runs, which is why it checks _notify for null.
            if (!_currentApp.CheckCurrent("FlipCalender_GALRERO", "", true))
            {
                Current.Shutdown(); return;
            }

            _Theme.Setup(null, false); ColorTheme.DllHook(false, true);
            // Every public static property of Colors becomes a named ColorData. vColors2 is the
            // same list without Transparent. ColorComboBox depends on both lists being built here
            // before any window opens.
            foreach (var cl in typeof(Colors).GetProperties())
                vColors1.Add(new ColorData((Color)cl.GetValue(null, null), cl.Name));
            vColors2 = new(vColors1);
            vColors2.RemoveAll(x => "Transparent" == x.Name);

            // Must precede everything below that reads Talker, Voice, Listen, SubWindow, LocalCode
            // or CityNo.
            FlipCalendar.Properties.Settings.Default.LoadSetting();
            // Needs WorkPath, which was set above, to find the note file.
            LoadNotes();
            WarekiTable.TableLoad();

            Weather6.LoadPanel();

            if (VTalk.Enable)
            {
                vTalkList = VTalk.Talkers("411", FlipCalendar.Properties.Settings.Default.Talker);
                // Assigns VoiceSupport and tests it in one step. Speech setup continues only when
                // at least one talker was found.
                if (VoiceSupport = 0 < vTalkList.Count)
                {
                    VTalk.Talk = FlipCalendar.Properties.Settings.Default.Voice;
                    #region 読み上げコマンド
                    // Some phrases share a command number: befoMonth1 and befoMonth2 both give 61,
                    // and befoYear1, befoYear2 and befoYear3 all give 71. VListen.SearchCmd
                    // returns these numbers to VListen_EventRecognition.
                    var vtalkitems = new List<VoiceTable>()
                    {
                        new() { Voice = dayWeather0, CmdNo = 10 },
                        new() { Voice = dayWeather1, CmdNo = 11 },
                        new() { Voice = dayWeather2, CmdNo = 12 },
                        new() { Voice = thisTime, CmdNo = 20 },
                        new() { Voice = weatherOn, CmdNo = 50 },
                        new() { Voice = weatherOff, CmdNo = 51 },
                        new() { Voice = thisMonth, CmdNo = 60 },
                        new() { Voice = befoMonth1, CmdNo = 61 },
                        new() { Voice = befoMonth2, CmdNo = 61 },
                        new() { Voice = nextMonth, CmdNo = 62 },
                        new() { Voice = thisYear, CmdNo = 70 },
                        new() { Voice = befoYear1, CmdNo = 71 },
                        new() { Voice = befoYear2, CmdNo = 71 },
                        new() { Voice = befoYear3, CmdNo = 71 },
                        new() { Voice = nextYear, CmdNo = 72 },
                        new() { Voice = dispCommd, CmdNo = 99 },
                        new() { Voice = closeCommd, CmdNo = 999 },

                    };
                    #endregion
                    // The recognition handler is attached only when Initialize succeeds.
                    if (VListen.Initialize("411", FlipCalendar.Properties.Settings.Default.Listen, vtalkitems))
                        VListen.EventRecognition += VListen_EventRecognition;
                }
            }

            // Requests made through WebRequest use no proxy.
            WebRequest.DefaultWebProxy = null;
            // Unhooked again in the window's Closing handler, which saves notes itself.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            SubWinType = FlipCalendar.Properties.Settings.Default.SubWindow;

            Libs.SetHtmlHead();

            // Region, area code and city index are set before CheckData. The check runs on the
            // thread pool and Wait blocks startup until the first weather check ends.
            Weather.LoadRegion();
            Weather.Code = FlipCalendar.Properties.Settings.Default.LocalCode;
            Weather.Index = FlipCalendar.Properties.Settings.Default.CityNo;
            Task.Run(async () => await Weather.CheckData())?.Wait();

            int wk = 0;
            bool bAlarm = false; string strVals = String.Empty;
            // "/alarm" only raises a flag, so the next argument is read as minutes. Example:
            // "/alarm 30" sets 30. A following argument that is not a number clears the flag and
            // leaves the default 15. Options are matched after ToLower.
            foreach (string cmd in Libs.ArgumentSplit(e.Args, ArgsURL, out strVals))
            {
                switch (cmd.ToLower())
                {
                    case "/sub":
                        SubWinType = true; break;

                    case "/main":
                        SubWinType = false; break;

                    case "/alarm":
                        bAlarm = true; break;

                    default:
                        if (bAlarm)
                        {
                            if (int.TryParse(cmd, out wk)) _AlarmMinutes = wk;
                            bAlarm = false;
                        }
                        break;
                }
            }

            Window win = null;
            if (SubWinType)
                win = new SubWindow();
            else
                win = new MainWindow();

            // Store installs copy the packaged icon to ModuleIcon in the work folder.
            if (StoreApp) Libs.CopyModuleIcon(ModuleIcon, "pack://application:,,,/Resources/FlipCalendar.ico");

            win.Closing += (s,ex) =>
            {
                // The shutdown steps run in this order: unhook the session event, cancel speech,
                // save the weather panel, record the minimized state, save sub-window data, save
                // settings, then save notes. Minimized has to be set before SaveSetting for it to
                // be stored.
                Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

                if (VoiceSupport) VTalk.SpeakAsyncCancelAll(); // 終了処理を抑制する対策
                Weather6.SavePanel();
                FlipCalendar.Properties.Settings.Default.Minimized = win.WindowState == WindowState.Minimized;
                if (SubWinType) (win as SubWindow).saveFormData();
                FlipCalendar.Properties.Settings.Default.SaveSetting();
                SaveNotes();
            };
            win.Show();
            // Placed after Show, because WindowInteropHelper.Handle is zero until the window has
            // been shown.
            _winHandle.SetMMFData("FlipCalender_GALRERO", new WindowInteropHelper(win).Handle);

            #region タスクトレイ
            // Tray_MenuOpening finds the display item by its Name "Disp" and refreshes its check
            // mark each time the menu opens.
            var contextMenu1 = new ContextMenu();
            contextMenu1.Opened += Tray_MenuOpening;
            MenuItem mnuDisp = new() { Header = "カレンダー表示(_D)", Name = "Disp", IsCheckable = true, IsChecked = win.WindowState == WindowState.Normal };
            mnuDisp.Click += Tray_Display_Click;
            MenuItem mnuSetting = new() { Header = "設定(_S)" };
            Image imgConfg = new Image { Source = this.FindResource("Confg") as BitmapImage, Width = 16, Height = 16 };
            mnuSetting.Icon = imgConfg;
            mnuSetting.Click += Tray_Setting_Click;
            MenuItem mnuVersion = new() { Header = "バージョン情報(_V)..." };
            Image imgVersion = new() { Source = this.FindResource("Help") as BitmapImage, Width = 16, Height = 16 };
            mnuVersion.Icon = imgVersion;
            mnuVersion.Click += Tray_Version_Click;
            MenuItem mnuExit = new() { Header = "閉じる(_C)" };
            Image imgExit = new() { Source = this.FindResource("Close") as BitmapImage, Width = 16, Height = 16 };
            mnuExit.Icon = imgExit;
            mnuExit.Click += Tray_Exit_Click;
            contextMenu1.Items.Add(mnuDisp);
            contextMenu1.Items.Add(mnuSetting);
            contextMenu1.Items.Add(mnuVersion);
            contextMenu1.Items.Add(new Separator());
            contextMenu1.Items.Add(mnuExit);

            Uri uri = new(_moduleIcon);
            // Created last. Notify shows balloon tips through it.
            _notify = new(uri, win.Title, contextMenu1);
            #endregion
        }
        private void Tray_MenuOpening(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            if (menu == null) return;

            foreach (object obj in menu.Items)
            {
                MenuItem wk = obj as MenuItem;
                if (wk != null && wk.Name == "Disp")
                {
                    wk.IsCheckable = true;
                    // Uses Application.MainWindow, so a maximized window also shows as unchecked.
                    wk.IsChecked = MainWindow.WindowState == WindowState.Normal;
                }
            }
        }
        protected override void OnExit(ExitEventArgs e)
        {
            _currentApp.Close();
            _winHandle.Close();
            // Null when startup stopped at the instance check.
            if (_notify != null) _notify.Dispose();
            ColorTheme.DllFree();
            base.OnExit(e);
        }
        #endregion

        #region 音声認識・読み上げ
        /// <summary>
        /// Selects the entry whose Code equals code. If there is none, it appends an unnamed entry
        /// to the shared list, resets ItemsSource so the box sees the new item, and selects the
        /// last match. The appended entry then appears in every combo box using that list.
        /// transparent picks vColors1, the list that still includes Transparent.
        /// </summary>
        public static void ColorComboBox(ComboBox box, Color code, bool transparent = false)
        {
            if (transparent)
            {
                box.ItemsSource = vColors1;
                box.SelectedItem = vColors1.Find(s => s.Code == code);
                if (box.SelectedItem != null) return;

                vColors1.Add(new ColorData(code, ""));
                box.ItemsSource = null;
                box.ItemsSource = vColors1;
                box.SelectedItem = vColors1.FindLast(s => s.Code == code);
            }
            else
            {
                box.ItemsSource = vColors2;
                box.SelectedItem = vColors2.Find(s => s.Code == code);
                if (box.SelectedItem != null) return;

                vColors2.Add(new ColorData(code, ""));
                box.ItemsSource = null;
                box.ItemsSource = vColors2;
                box.SelectedItem = vColors2.FindLast(s => s.Code == code);
            }
        }
        private void VListen_EventRecognition(object sender, ListenArgs e)
        {
            // Only a positive command number from the speech group (10 to 20, or 70 to 72) gets
            // the note that voice output is off. Every recognition shows a tip.
            int wk = VListen.SearchCmd(e.Text);
            string text = e.Text;
            if (!VTalk.Talk && 0 < wk)
                if (wk <= 20 || wk == 70 || wk == 71 || wk == 72)
                    text += "\n音声はOffです。";
            MsgBox.PopupTip(Calendar, text);

            switch (wk)
            {
                case 10:
                case 11:
                case 12:
                    // wk - 10 maps 10, 11 and 12 to days 0, 1 and 2. ℃ is replaced in the text
                    // before it is read aloud.
                    Voice(Weather.Local.vDays[ wk - 10].descri.Replace("℃","ど"));
                    break;

                case 20:
                case 50:
                case 51:
                case 60:
                case 61:
                case 62:
                case 70:
                case 71:
                case 72:
                case 99:
                    OnCommand(wk);
                    break;

                case 999:
                    // Command 999 ends the application.
                    Current.Shutdown(); break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Uses the same numbers as the voice table, so a caller outside speech can trigger the
        /// same actions. 99 toggles the window through Tray_Display_Click with null arguments.
        /// </summary>
        public void OnCommand(int no)
        {
            switch (no)
            {
                case 20:
                    Calendar.Clock.SpeekTime(); break;
                case 50:
                    Calendar.Today();
                    Weather.Disp = true;
                    Calendar.Weather(Weather.Disp); break;
                case 51:
                    Weather.Disp = false;
                    Calendar.Weather(Weather.Disp); break;
                case 60:
                    Calendar.Today(); break;
                case 61:
                    Calendar.MonthDown(); break;
                case 62:
                    Calendar.MonthUp(); break;
                case 70:
                    Calendar.ThisYear(); Calendar.Year.SpeekYear(0); break;
                case 71:
                    Calendar.YearDown(); Calendar.Year.SpeekYear(0); break;
                case 72:
                    Calendar.YearUp(); Calendar.Year.SpeekYear(0); break;
                case 99:
                    Tray_Display_Click(this, null); break;
                default:
                    break;
            }
        }

        public static void Voice(string text)
        {
            // Does nothing when speech is unsupported or output is off.
            if (!VoiceSupport) return;

            if (VTalk.Talk)
            {
                // Pending speech is cancelled first. The new text is read after a 100 ms delay
                // queued on the dispatcher.
                VTalk.SpeakAsyncCancelAll();
                Current.Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(100);
                    VTalk.Readaloud(text);
                });
            }
        }

        public static void Speaking(UIElement elm)
        {
            if (!VoiceSupport) return;

            // Cancels speech that is already running, then flips output and stores the new state
            // in settings.
            if (VTalk.Talk) VTalk.SpeakAsyncCancelAll();
            VTalk.Talk = !VTalk.Talk;
            string text = VTalk.Talk ? "音声:On" : "音声:Off";
            MsgBox.PopupTip(elm, text);
            FlipCalendar.Properties.Settings.Default.Voice = VTalk.Talk;
        }

        public static void Listening(UIElement elm)
        {
            if (!VoiceSupport) return;

            // The displayed text and the stored setting read Active back after SetState, not the
            // requested value.
            VListen.SetState(!VListen.Active);
            string text = VListen.Active ? "音声認識:On" : "音声認識:Off";
            MsgBox.PopupTip(elm, text);
            FlipCalendar.Properties.Settings.Default.Listen = VListen.Active;
        }
        #endregion

        #region 月間表示
        public void ResetNotify()
        {
            _NotifyMsg = String.Empty;
            // new(0) makes NotifyTime false until setNotify runs again.
            _NotifyTime = new(0);
        }
        public void Notify()
        {
            // Runs only when a message exists and its due time has passed.
            if (string.IsNullOrEmpty(_NotifyMsg) || !NotifyTime) return;

            #region メッセージ表示
            string title = string.Empty;
            string mbody = string.Empty;
            // The first non-empty line becomes the title and the remaining non-empty lines the
            // body. An empty body becomes " \n" so the tip still has body text.
            foreach (string line in _NotifyMsg.Split(new char[] { '\n' }))
            {
                if (0 < line.Length)
                {
                    if (title.Length == 0) title = line;
                    else mbody += line + '\n';
                }
            }
            if (String.IsNullOrEmpty(mbody)) mbody = " \n";
            _notify.ShowBalloonTip(500, title, mbody, ToolTipIconEx.Info);
            #endregion

            ResetNotify();
            // _vList is sorted with the latest start first, so Last() is the earliest item left
            // that is not done.
            _vList.RemoveAll(m => m.Done == true);
            if (0 < _vList.Count) setNotify(_vList.Last());
        }
        /// <summary>
        /// Timer messages carry flags. Notify handles due tips and M10 triggers a weather refresh.
        /// </summary>
        public async Task NotifyMsg(object sender, MsgEventArgs e)
        {
            // 定刻
            if ((e.Type & MsgType.Notify) != 0) Notify();

            // 10分毎に天気情報受信
            if ((e.Type & MsgType.M10) != 0) await Weather.CheckData();
        }
        /// <summary>
        /// A null data means today's merged memo from GetMemoData, with weekday 0. When that day
        /// has no text, or parsing fails, the pending tip is cleared.
        /// </summary>
        public void NotifyUpdate(MemoData data)
        {
            // 通知予約
            if (data == null)
            {
                uint nDate = getToday();
                data = new() { nDate = nDate };
                if (GetMemoData(nDate, data, 0) == false)
                {
                    ResetNotify(); return;
                }
            }
            if (new iCalendar().Parser(data, _vList, false) == false)
            {
                ResetNotify(); return;
            }
            // Items are ordered latest start first. The loop clears Done and schedules the first
            // item that has already started. Example at 12:00 with items at 17:00, 13:00 and 9:00:
            // 9:00 gets due time 8:45, so it fires on the next Notify. Notify then removes it and
            // schedules 13:00 for 12:45.
            _vList.Sort((a, b) => b.STime.CompareTo(a.STime));
            foreach (var itm in _vList)
            {
                // 実行
                itm.Done = false;
                if (itm.STime < DateTime.Now)
                {
                    setNotify(itm); return;
                }
            }
            // Reached when nothing has started yet, so the earliest item is scheduled.
            setNotify(_vList.Last());
        }
        private void setNotify(iCalendar.Data data)
        {
            _NotifyMsg = data.Message();
            // Example: a start of 10:00 with 15 alarm minutes gives 9:45.
            _NotifyTime = data.STime.Subtract(new TimeSpan(0, _AlarmMinutes, 0));
            // Marking Done lets Notify drop this item after showing it.
            data.Done = true;
        }
        private void Tray_Display_Click(object sender, RoutedEventArgs e)
        {
            // Switches between minimized and normal. A maximized window becomes minimized.
            if (Current.MainWindow.WindowState != WindowState.Minimized)
                Current.MainWindow.WindowState = WindowState.Minimized;
            else
                Current.MainWindow.WindowState = WindowState.Normal;
        }
        private void Tray_Setting_Click(object sender, RoutedEventArgs e)
        {
            (new ButtonAutomationPeer(Calendar.btnSetup).GetPattern(PatternInterface.Invoke)
                as IInvokeProvider).Invoke();
        }
        private void Tray_Version_Click(object sender, RoutedEventArgs e)
        {
            AboutDlg(new WindowInteropHelper(Current.MainWindow).Handle);
        }
        private void Tray_Exit_Click(object sender, RoutedEventArgs e)
        {
            Current.Shutdown();
        }
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // SaveNotes returns immediately when MemoUpdate is false.
            SaveNotes();
        }
        #endregion

        #region スケジューラ
        // 2023/04/01(土曜日)
        public static uint getToday()
        {
            // Dates are packed as year*10000+month*100+day, so month 3 and day 9 fill the last
            // four digits as 0309. The numbers sort in date order.
            DateTime dtToday = DateTime.Today;
            return setDate(dtToday.Year, dtToday.Month, dtToday.Day);
        }

        public static uint setDate(int nYear, int nMonth, int nDay)
        {
            return (uint)(nYear * 10000 + nMonth * 100 + nDay);
        }

        /// <summary>
        /// ddd produces the abbreviated day name of the current culture.
        /// </summary>
        public static string getDate(uint nDate)
        {
            return $"{getDateTime(nDate):yyyy年 M月 d日 (ddd)}";
        }

        public static void getDate(uint nDate, out int nYear, out int nMonth, out int nDay)
        {
            // Unpacks setDate's encoding. A value ending in 0309 gives month 309/100 = 3 and day
            // 309 - 300 = 9.
            nYear = (int)(nDate / 10000);
            nMonth = (int)((nDate - (long)nYear * 10000) / 100);
            nDay = (int)(nDate - (long)nYear * 10000 - (long)nMonth * 100);
        }

        public static DateTime getDateTime(uint nDate)
        {
            getDate(nDate, out int nYear, out int nMonth, out int nDay);
            // The DateTime constructor throws for impossible combinations, for example day 0 or
            // month 13.
            return new DateTime(nYear, nMonth, nDay);
        }

        public static void MemoAdd(MemoData data)
        {
            // One memo per date: any memo for data.nDate is removed first. Empty text therefore
            // only deletes. MemoUpdate is set even when nothing changed.
            MemoUpdate = true;
            MemoList.RemoveAll(m => data.nDate == m.nDate);
            if (String.IsNullOrEmpty(data.strMemo)) return;

            // Stores a new MemoData built from data, not data itself.
            MemoList.Add(new(data));
        }
        public static int MemoSearch(uint nKey, MemoData data)
        {
            // Returns the position of the first memo for nKey after CopyFrom fills data. It
            // returns -1 and leaves data untouched when there is none.
            int index = 0;
            foreach (var n in MemoList)
            {
                if (n.nDate == nKey)
                {
                    data.CopyFrom(n);
                    return index;
                }
                index++;
            }
            return -1;
        }
        public static bool GetMemoData(uint nKey, MemoData data, int week)
        {
            getDate(nKey, out int nYear, out int nM1, out int nD1);
            data.strMemo = String.Empty;
            // Memos match on an exact date or when IsAnniversary accepts the month and day. Texts
            // are joined with a separator line, and each CopyColor lets the last match decide the
            // colors.
            foreach (var n in MemoList.Where(n => n.IsAnniversary(nM1, nD1) || n.nDate == nKey))
            {
                data.CopyColor(n);
                // テキスト
                if (String.IsNullOrEmpty(data.strMemo))
                    data.strMemo = n.strMemo;
                else
                    data.strMemo += "\n------\n" + n.strMemo;
                // 経年
                uint year = (uint)(n.nDate / 10000);
                if (year < nYear)
                    data.strMemo += $"\n{year}年から{nYear - year}年目";
            }

            // 週間
            int kubun = (nD1 - 1) / 7 + 1;
            // kubun numbers the week of the month: days 1 to 7 give 1, 8 to 14 give 2, and 29 to
            // 31 give 5. A week entry with kubun 0 matches every week, and the weekday must equal
            // (StartWeek+week)%7.
            week = (StartWeek + week) % 7;
            foreach (var n in WeekList.Where(n => (kubun == n.bKubun || n.bKubun == 0) && week == n.bWeek))
            {
                if (String.IsNullOrEmpty(data.strWeek))
                    data.strWeek = n.strText;
                else
                    data.strWeek += "\n------\n" + n.strText;
                // 背景
                data.cWeek = n.clrLine;
            }

            // 月間
            foreach (var n in MonthList.Where(n => (nM1 == n.bMonth || n.bMonth == 0) && nD1 == (n.bDay + 1)))
            {
                // bDay counts from zero, so bDay 0 matches day 1. bMonth 0 matches every month.
                // The last matching entry sets cMonth.
                if (String.IsNullOrEmpty(data.strMonth))
                    data.strMonth = n.strText;
                else
                    data.strMonth += "\n------\n" + n.strText;
                // 背景
                data.cMonth = n.clrLine;
            }
            // True when any of the memo, week or month texts is non-empty.
            return !(String.IsNullOrEmpty(data.strMemo) &&
                    String.IsNullOrEmpty(data.strWeek) &&
                    String.IsNullOrEmpty(data.strMonth));
        }


        public static bool SaveNotes()
        {
            if (MemoUpdate == false) return false;

            XmlWriterSettings settings = new();
            settings.Indent = true;
            settings.IndentChars = "    ";

            // The unsigned difference wraps when a is earlier, and the cast to int makes it
            // negative. Encoded dates differ by far less than 2^31, so the order comes out
            // correct.
            MemoList.Sort((a, b) => (int)(a.nDate - b.nDate));

            string fname = Path.Combine(WorkPath, _strFileName);
            try
            {
                using XmlWriter writer = XmlWriter.Create(fname, settings);
                // The root element holds memos, weeks, months and the single Message element.
                // LoadNotes reads them back by element name.
                writer.WriteStartElement("DateMemo");
                foreach (MemoData n in MemoList) n.SaveData(writer);
                foreach (WeekData n in WeekList) n.SaveData(writer);
                foreach (MonthData n in MonthList) n.SaveData(writer);
                writer.WriteStartElement("Message");
                writer.WriteAttributeString("Text", FlipCalendar.Properties.Settings.Default.Message);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            catch { return false; }
            // Reached only when writing succeeded. Any exception above returns false and leaves
            // MemoUpdate set, so a later call tries again.
            MemoUpdate = false; return true;
        }

        public static bool LoadNotes()
        {
            // Only MemoList is emptied here. Week and month entries are appended to what those
            // lists already hold.
            MemoList.Clear();
            string fname = Path.Combine(WorkPath, _strFileName);
            try
            {
                using XmlReader reader = XmlReader.Create(fname);                
                // Each element named Data, Week, Month or Message is handed to its constructor, or
                // for Message its Text attribute goes to settings. Other elements are skipped.
                while (reader.Read() == true)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Data")
                        {
                            if (reader.NodeType != XmlNodeType.EndElement)
                                MemoList.Add(new MemoData(reader));
                        }

                        else if (reader.Name == "Week")
                        {
                            if (reader.NodeType != XmlNodeType.EndElement)
                                WeekList.Add(new WeekData(reader));
                        }

                        else if (reader.Name == "Month")
                        {
                            if (reader.NodeType != XmlNodeType.EndElement)
                                MonthList.Add(new MonthData(reader));
                        }

                        else if (reader.Name == "Message")
                        {
                            if (reader.NodeType != XmlNodeType.EndElement)
                                FlipCalendar.Properties.Settings.Default.Message = reader.GetAttribute("Text");
                        }
                    }
                }
            }
            catch { return true; }  // 無くても正常終了とする
            return true;
        }
        #endregion

        #region version Information
        public static VersionInfo VerInfo { get; private set; } = new(Assembly.GetExecutingAssembly());
        public static ColorTheme _Theme { get; private set; } = new();
        public static List<ColorData> vColors1 { get; private set; } = new();
        /// <summary>
        /// Null until OnStartup fills it.
        /// </summary>
        public static List<ColorData> vColors2 { get; private set; }

        public static void AboutDlg(IntPtr hwnd)
        {
            // バージョン情報
            Rect rect = Rect.Empty;
            // Main-window mode passes the calendar's offset and size to the dialog. Sub-window
            // mode passes Rect.Empty.
            if (!SubWinType)
            {
                rect = new Rect(_Transl.X, _Transl.Y, CALENDAR_WIDTH, CALENDAR_HEIGHT);
            }
            // StoreApp decides which of the two links the dialog shows.
            string url = StoreApp ? "https://blog.example/article/FlipCalendar.html" :
                                     "https://downloads.example/soft/flipcalendar.html";
            VerInfo.Title = Title + " Version " + VerInfo.VersionStr;
            VerInfo.VectorUrl = url;
            VerInfo.Copyright = "Copyright 2013-2026.";
            VerInfo.IconImage = new BitmapImage(new Uri(_moduleIcon));
            VerInfo.Field = rect;
            new AboutDialog(VerInfo).ShowDialog(hwnd, null);
        }
        #endregion

        #region MonthView
        /// <summary>
        /// Nothing in this class assigns it, yet the recognition handler, OnCommand and
        /// Tray_Setting_Click use it directly, so it must be set before those run.
        /// </summary>
        public static FlipMonth Calendar { get; set; } = null;
        #endregion


    }
}
