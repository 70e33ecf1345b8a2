/*
 * Opens and manages small per-day weather windows. Weather6Hour hosts a Ctrl6HourDay for one day
 * index. It places itself at a remembered position or centred on the main window's screen, follows
 * the system light or dark theme and rescales with keys. WeatherWindow keeps at most one open
 * window per day index 0 to 13. When a window closes, it stores that window's position and scale
 * in vPoint, and it moves those values to and from the Win6Hour setting through LoadPanel and
 * SavePanel. Create hands each new window its vPoint entry, so loaded values decide where it
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace FlipCalendar
{
  //===========================================================================
  /// <summary>
  /// WeatherWindow位置情報
  /// </summary>
  public class WeatherPos
  {
    public int no;
    public Point point;
    public double scale;
  }
  /// <summary>
  /// WeatherWindow
  /// </summary>
  public partial class Weather6Hour : Window
  {
    /// <summary>
    /// Added to the hosted control's scaled width and height to size the window around it.
    /// </summary>
    const int BORDER_SPACE = 16;
    const int GWL_STYLE = -16;
    const uint WS_SYSMENU = 0x00080000;
    const uint SWP_NOACTIVATE = 0x0010;

    private Ctrl6HourDay _Control;
    public double Rate { get { return _Control.Rate; } }
    public int No { get { return _Control.No; } }

    ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

    /// <summary>
    /// ハンドル
    /// </summary>
    private IntPtr Handle
    {
      // A new WindowInteropHelper is made on each call; the handle is zero until the window's
      // source exists, so it is only read from SourceInitialized onward.
      get { return new WindowInteropHelper(this).Handle; }
    }

    //=========================================================================
    /// <summary>
    /// コンストラクター
    /// </summary>
    public Weather6Hour(WeatherPos pos)
    {
      InitializeComponent();

      Loaded += Weather6Hour_Loaded;
      KeyDown += Weather6Hour_KeyDown;

      SourceInitialized += (s, e) =>
      {
        uint style = (uint)ControlLibrary.Win32API.GetWindowLongPtr(Handle, GWL_STYLE);
        // Clearing WS_SYSMENU removes the system menu and caption buttons, so the window is closed
        // through the control's EventClose instead.
        style &= ~WS_SYSMENU;
        ControlLibrary.Win32API.SetWindowLongPtr(Handle, GWL_STYLE, style);

        // オーナーウインドウを持たないときノータスクバー状態になる
        Owner = Application.Current.MainWindow;

        // A saved position of exactly (0,0) means none, so the window is centred in the working
        // area of the owner's screen: a 1920-wide area and Width 400 give x = area.X + 760.
        // Otherwise the saved rectangle goes through CheckScreen before the move. Both moves keep
        // size and z-order and do not activate the window.
        if (0 == pos.point.X && 0 == pos.point.Y)
        {
          System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Owner).Handle).WorkingArea;

          // ウインドウを中央に表示
          int x = (int)(area.X + (area.Width - Width) / 2);
          int y = (int)(area.Y + (area.Height - Height) / 2);
          ControlLibrary.Win32API.SetWindowPos(Handle, 0, x, y, 0, 0, ControlLibrary.Win32API.SWP_NOSIZE | ControlLibrary.Win32API.SWP_NOZORDER | SWP_NOACTIVATE);
        }
        else
        {
          int left = (int)pos.point.X;
          int top = (int)pos.point.Y;
          int right = (int)(left + Width);
          int bottom = (int)(top + Height);
          ControlLibrary.Win32API.CheckScreen(ref left, ref top, ref right, ref bottom);
          ControlLibrary.Win32API.SetWindowPos(Handle, 0, left, top, 0, 0, ControlLibrary.Win32API.SWP_NOSIZE | ControlLibrary.Win32API.SWP_NOZORDER | SWP_NOACTIVATE);
        }
      };
      MouseLeftButtonDown += (s, e) =>
      {
        DragMove();
      };
      _Control = new Ctrl6HourDay(pos.no, pos.scale);
      _Control.EventClose += Control_EventClose;
      GridRoot.Children.Add(_Control);
      // The window size is the control's size times its Rate plus BORDER_SPACE; Scale recomputes
      // it the same way after each change.
      Width = _Control.Width * _Control.Rate + BORDER_SPACE;
      Height = _Control.Height * _Control.Rate + BORDER_SPACE;

      _Control.HorizontalAlignment = HorizontalAlignment.Left;
      _Control.VerticalAlignment = VerticalAlignment.Top;
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// Load
    /// </summary>
    private void Weather6Hour_Loaded(object sender, RoutedEventArgs e)
    {
      // The theme is set up before ChangeTheme reads DarkMode. The hook is added afterwards, so
      // later theme messages reach WndProc.
      _Theme.Setup(null, false, true, true);
      ChangeTheme(_Theme.DarkMode);

      SetData();

      HwndSource source = HwndSource.FromHwnd(Handle);
      source.AddHook(new HwndSourceHook(WndProc));
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// ウィンドウプロシージャ
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
    {
      // When CheckTheme reports a theme change, the brushes are swapped at once and the data is
      // reloaded 100 ms later, and the message is marked handled; the result is always zero.
      if (_Theme.CheckTheme(this, msg, lParam, true))
      {
        ChangeTheme(_Theme.DarkMode);
        Dispatcher.InvokeAsync(async () =>
        {
          await System.Threading.Tasks.Task.Delay(100); // サムネイル表示のリフレッシュ
          SetData();
        });
        handled = true;
      }
      return IntPtr.Zero;
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// KeyDown
    /// </summary>
    void Weather6Hour_KeyDown(object sender, KeyEventArgs e)
    {
      // PageUp and Add enlarge, PageDown and Subtract shrink, and Home resets through Scale(false,
      // true). Left and Right go to the control; other keys are ignored.
      switch (e.Key)
      {
        case Key.PageUp:
        case Key.Add: // 拡大
          Scale(true);
          break;
        case Key.PageDown:
        case Key.Subtract: // 縮小
          Scale(false);
          break;
        case Key.Home: // リセット
          Scale(false, true);
          break;
        case Key.Left:
        case Key.Right:
          _Control.LeftRightKey(e);
          break;
      }
    }
    //---------------------------------------------------------------------
    public void ChangeTheme(bool dark)
    {
      if (dark)
      {
        // DataContext is an anonymous object of brushes. Dark mode uses white text on black; light
        // mode uses black text, a beige border, a dark-gray title and white week, day and item
        // areas.
        _Control.DataContext = new { Text = Brushes.White, Border = Brushes.Black, Title = Brushes.Black, Week = Brushes.Black, Day = Brushes.Black, Item = Brushes.Black };
      }
      else
      {
        _Control.DataContext = new { Text = Brushes.Black, Border = Brushes.Beige, Title = Brushes.DarkGray, Week = Brushes.White, Day = Brushes.White, Item = Brushes.White };
      }
    }
    //---------------------------------------------------------------------
    public void Scale(bool up, bool reset = false)
    {
      _Control.Scale(up, reset);
      Width = _Control.Width * _Control.Rate + BORDER_SPACE;
      Height = _Control.Height * _Control.Rate + BORDER_SPACE;
    }
    //---------------------------------------------------------------------
    public void SetData()
    {
      _Control.SetData();
    }
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    /// <summary>
    /// Close Control
    /// </summary>
    private void Control_EventClose(object sender, EventArgs e)
    {
      Close();
    }
  }
  //===========================================================================
  /// <summary>
  /// WeatherWindow
  /// </summary>
  public class WeatherWindow
  {
    /// <summary>
    /// MaxData is 14 days × 3 values (x, y, scale) = 42 fields in the saved setting.
    /// </summary>
    const int MaxDay = 14;
    const int DataCount = 3; // WeatherPosのデータ個数
    const int MaxData = MaxDay * DataCount;
    private List<Weather6Hour> vWindow = new List<Weather6Hour>();
    /// <summary>
    /// One WeatherPos per day index. Create uses no directly as the array index, so it must be 0 to
    /// 13.
    /// </summary>
    private WeatherPos[] vPoint = new WeatherPos[MaxDay];

    //---------------------------------------------------------------------
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WeatherWindow()
    {
      for (int i = 0; i < MaxDay; i++)
      {
        vPoint[i] = new WeatherPos
        {
          no = i,
        };
      }
    }
    //---------------------------------------------------------------------
    public void Create(int no)
    {
      // A day that already has a window brings that window to the front instead of opening a
      // second one.
      Weather6Hour window = vWindow.Find(n => n.No == no);
      if (null != window)
      {
        window.Activate();
        return;
      }
      window = new Weather6Hour(vPoint[no]);
      window.Show();
      vWindow.Add(window);
      // The Closing handler removes the window from vWindow, so each index has at most one live
      // window.
      window.Closing += Hour_Closing;
    }
    //---------------------------------------------------------------------
    private void Hour_Closing(object sender, EventArgs e)
    {
      Weather6Hour control = sender as Weather6Hour;
      if (null != control)
      {
        ControlLibrary.WINDOWPLACEMENT wind;
        // If the placement cannot be read, the position is stored as (0,0), which makes the next
        // window for that day open centred.
        if (!ControlLibrary.Win32API.GetWindowPlacement(new WindowInteropHelper(control).Handle, out wind))
        {
          wind.rcNormalPosition_left = 0;
          wind.rcNormalPosition_top = 0;
        }
        vPoint[control.No].point.X = wind.rcNormalPosition_left;
        vPoint[control.No].point.Y = wind.rcNormalPosition_top;
        vPoint[control.No].scale = control.Rate;
        vWindow.Remove(control);
      }
    }
    //---------------------------------------------------------------------
    public void Update()
    {
      foreach (Weather6Hour hour in vWindow)
      {
        hour.SetData();
      }
    }
    //---------------------------------------------------------------------
    public void LoadPanel()
    {
      // Fewer than 42 fields, an empty setting included, resets every day to (0,0) and scale 1.0.
      string[] Data = Properties.Settings.Default.Win6Hour.Split(',');
      if (Data.Length < MaxData)
      {
        for (int i = 0; i < MaxDay; i++)
        {
          vPoint[i].point.X = 0;
          vPoint[i].point.Y = 0;
          vPoint[i].scale = 1.0;
        }
        return;
      }

      int a, count;
      double scale;
      for (int i = 0; i < MaxData; i += DataCount)
      {
        var no = i / DataCount;
        count = 0;
        if (int.TryParse(Data[i], out a))
        {
          vPoint[no].point.X = a;
          count++;
        }
        if (int.TryParse(Data[i + 1], out a))
        {
          vPoint[no].point.Y = a;
          count++;
        }
        if (double.TryParse(Data[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
        {
          vPoint[no].scale = scale;
          count++;
        }

        // A triple counts only when all three values parse; otherwise only that day falls back to
        // (0,0) and scale 1.0.
        if (DataCount != count)
        {
          vPoint[no].point.X = 0;
          vPoint[no].point.Y = 0;
          vPoint[no].scale = 1.0;
        }
      }
    }
    //---------------------------------------------------------------------
    public void SavePanel()
    {
      string Data = string.Empty;
      for (int i = 0; i < MaxDay; i++)
      {
        // Each value is followed by a comma, so 14 triples split into 43 fields, the last one
        // empty, and LoadPanel reads only the first 42. Scale is written with the invariant
        // culture to match how LoadPanel parses it.
        Data += string.Format("{0:F0},", vPoint[i].point.X);
        Data += string.Format("{0:F0},", vPoint[i].point.Y);
        Data += string.Format(CultureInfo.InvariantCulture, "{0},", vPoint[i].scale);
      }

      Properties.Settings.Default.Win6Hour = Data;
    }
  }
}
