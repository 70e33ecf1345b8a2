/*
 * Holds display, colour, window-position and voice settings in one shared instance whose property
 * initializers are the defaults. SaveSetting writes every property as a child element of a
 * Settings root in Setting.xml under App.WorkPath, then lets App.VListen and VoiceSetDlg append
 * their own elements inside that root. LoadSetting finds the root element and hands the reader to
 * GetSettings, which matches child element names and passes each element's text, with the
 * property's current value, to Libs.CheckValue. If anything in that file read throws, LoadRegistry
 * reads a smaller set of values from a registry key instead. Exceptions in saving and loading are
 * caught and never reach the caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using ControlLibrary;
using Microsoft.Win32;

namespace FlipCalendar.Properties;

/// <summary>
/// Every setting keeps its initializer value until the XML file or the registry supplies another,
/// so a value that is missing from both stays at the default shown here.
/// </summary>
internal sealed class Settings : ViewModelBase
{
    /// <summary>
    /// Created once, when the class is first used. Default returns this same object every time, so
    /// all callers read and write one set of values.
    /// </summary>
    static Settings defaultInstance = new Settings();

    public static Settings Default {get {return defaultInstance;}}
    
    /// <summary>
    /// Subkey of HKEY_CURRENT_USER that LoadRegistry reads when the XML file cannot be loaded.
    /// Nothing in this class writes to it.
    /// </summary>
    private const string _oldApp = @"Software\MelvoLia\FlipCalender";
    //ソフトの情報
    private const string _strFileName = "Setting.xml";
    /// <summary>
    /// Set from the Version element on load, with the current value passed as the fallback.
    /// SaveSetting does not write this field; it writes App.VerInfo.Version instead.
    /// </summary>
    private Version Version = new Version();

    /// <summary>
    /// MainWindow is filled from either a MainWindow or a WindowPlacement element, but it is saved
    /// only under MainWindow.
    /// </summary>
    public string MainWindow {get; set;}  = string.Empty;
    public string SettingDlg { get; set; } = string.Empty; // 設定ダイアログ位置
    public string MemoDlg { get; set; } = string.Empty;    // 予定メモ入力ダイアログ位置
    public string Win6Hour { get; set; } = string.Empty;   // 6時間計算機ダイアログ位置

    /// <summary>
    /// SaveSetting and GetSettings never write or read Message, so it is not kept between runs.
    /// </summary>
    public string Message { get; set; } = string.Empty;
    public string FontName { get; set; } = "Meiryo UI";
    public string LocalCode { get; set; } = "3/16/";
    public int DispRate { get; set; } = 60;
    public bool SubWindow { get; set; }
    public bool OverDays { get; set; } = true;
    public bool DispZoom { get; set; } = true;
    public bool DispAngle { get; set; }
    public int PointX { get; set; }
    public int PointY { get; set; }
    public int Angle { get; set; }
    public bool Boundary { get; set; } = true;
    public bool SecDisplay { get; set; }
    /// <summary>
    /// Colours are saved by string interpolation, which uses Color.ToString. Gold, for example, is
    /// written as #FFFFD700 and is handed back to Libs.CheckValue on load.
    /// </summary>
    public Color TextColor { get; set; } = Colors.Gold;
    public Color BackColor { get; set; } = Colors.Black;
    public Color Othersday { get; set; } = Colors.Gray;
    public Color MemoMark { get; set; } = Colors.Red;
    public Color Saturday { get; set; } = Colors.Blue;
    public Color Sunday { get; set; } = Colors.Red;
    public Color Holiday { get; set; } = Colors.Red;
    public Color Today { get; set; } = Colors.CornflowerBlue;
    public Color Outline { get; set; } = Colors.Blue;
    public Color Rokuyou1 { get; set; } = Colors.Pink;
    public Color Rokuyou2 { get; set; } = Colors.Black;
    public Color Rokuyou3 { get; set; } = Colors.Black;
    public Color Rokuyou4 { get; set; } = Colors.Black;
    public Color Rokuyou5 { get; set; } = Colors.Black;
    public Color Rokuyou6 { get; set; } = Colors.Gray;
    public int StartWeek { get; set; }
    public bool Rokuyou { get; set; }
    public bool Voice { get; set; }
    public bool Listen { get; set; }
    public int Talker { get; set; }
    public int CityNo { get; set; }
    public bool TaskBarIcon { get; set; } = true;
    public Color HeadTip { get; set; } = Colors.Yellow;
    public Color TextTip { get; set; } = Colors.White;
    public Color BackTip { get; set; } = Colors.DodgerBlue;
    public bool Minimized { get; set; }


    /// <summary>
    /// Runs only when LoadSetting fails. It reads a subset of values: Holiday, the Rokuyou colours,
    /// the tip colours, the voice settings and the window-placement strings are not read here, so
    /// they keep their current values. Any exception stops the reads at that point, keeps the
    /// values assigned before it, and is swallowed.
    /// </summary>
    private void LoadRegistry()
    {
        try
        {
            // OpenSubKey returns null when the key is absent. The first GetValue call on null then
            // throws, which lands in the empty catch and leaves every value unchanged.
            using (RegistryKey cur = Registry.CurrentUser.OpenSubKey(_oldApp))
            {
                // Booleans were stored as DWORD numbers, so the value is cast to int and any
                // non-zero counts as true; a missing one falls back to the current value as 1 or 0.
                SecDisplay = (int)cur.GetValue("SecDisplay", SecDisplay ? 1 : 0) != 0 ;
                OverDays = (int)cur.GetValue("OverDays", OverDays ? 1 : 0) != 0;
                // Colours were stored as strings. A missing entry falls back to the colour's name,
                // and ConvertColor is also given the matching Color as its second argument.
                TextColor = ColorData.ConvertColor((string)cur.GetValue("TextColor", "Gold"), Colors.Gold);
                BackColor = ColorData.ConvertColor((string)cur.GetValue("BackColor", "Black"), Colors.Black);
                Sunday = ColorData.ConvertColor((string)cur.GetValue("Sunday", "Red"), Colors.Red);
                Saturday = ColorData.ConvertColor((string)cur.GetValue("Saturday", "Blue"), Colors.Blue);
                Today = ColorData.ConvertColor((string)cur.GetValue("Today", "CornflowerBlue"), Colors.CornflowerBlue);
                Othersday = ColorData.ConvertColor((string)cur.GetValue("Othersday", "Gray"), Colors.Gray);
                MemoMark = ColorData.ConvertColor((string)cur.GetValue("MemoMark", "Red"), Colors.Red);
                Outline = ColorData.ConvertColor((string)cur.GetValue("Outline", "Blue"), Colors.Blue);
                // Integers are unboxed with a direct cast. A value stored with a different
                // registry type makes the cast throw, which ends the load at this line.
                DispRate = (int)cur.GetValue("DispRate", DispRate);
                StartWeek = (int)cur.GetValue("StartWeek", StartWeek);
                Angle = (int)cur.GetValue("Angle", Angle);
                PointX = (int)cur.GetValue("PointX", PointX);
                PointY = (int)cur.GetValue("PointY", PointY);
                DispAngle = (int)cur.GetValue("DispAngle", DispAngle ? 1 : 0) != 0;
                // A missing dialog position returns the current string, so the empty-string
                // default survives.
                MemoDlg = (string)cur.GetValue("MemoDlg", MemoDlg);
                SettingDlg = (string)cur.GetValue("SettingDlg", SettingDlg);
                DispZoom = (int)cur.GetValue("DispZoom", DispZoom ? 1 : 0) != 0;
            }
        }
        catch
        {
        }
    }

    //  設定ファイルを保存する
    public void SaveSetting()
    {
        // Indentation only makes the file easier to read by hand. GetSettings matches by element
        // name and does not depend on layout.
        XmlWriterSettings settings = new()
        {
            Indent = true,
            IndentChars = "    "
        };

        // This must resolve to the same path that LoadSetting reads.
        String strFname = Path.Combine(App.WorkPath, _strFileName);
        // A failure in creating or writing the file is swallowed, so the caller is never told that
        // the save did not happen.
        try
        {
            // XmlWriter.Create replaces any existing file at this path. Disposing the writer at
            // the end of the using block flushes the output.
            using (XmlWriter xr = XmlWriter.Create(strFname, settings))
            {
                // GetSettings stops at the end tag of this root, so every setting must be written
                // as a child of it.
                xr.WriteStartElement("Settings");
                // The running application's version is recorded here, not the Version field read
                // at load.
                xr.WriteElementString("Version", $"{App.VerInfo.Version}");
                xr.WriteElementString("MainWindow", MainWindow);
                xr.WriteElementString("SettingDlg", SettingDlg);
                xr.WriteElementString("MemoDlg", MemoDlg);
                xr.WriteElementString("Win6Hour", Win6Hour);
                xr.WriteElementString("FontName", FontName);
                // Interpolating a bool writes True or False, and an int writes its decimal digits.
                // GetSettings passes this text back through Libs.CheckValue.
                xr.WriteElementString("SubWindow", $"{SubWindow}");
                xr.WriteElementString("DispAngle", $"{DispAngle}");
                xr.WriteElementString("DispZoom", $"{DispZoom}");
                xr.WriteElementString("PointX", $"{PointX}");
                xr.WriteElementString("PointY", $"{PointY}");
                xr.WriteElementString("Angle", $"{Angle}");
                xr.WriteElementString("DispRate", $"{DispRate}");
                xr.WriteElementString("Boundary", $"{Boundary}");
                xr.WriteElementString("SecDisplay", $"{SecDisplay}");
                xr.WriteElementString("OverDays", $"{OverDays}");
                xr.WriteElementString("StartWeek", $"{StartWeek}");
                // Colours are written by the same interpolation. BackColor Black, for example,
                // becomes #FF000000.
                xr.WriteElementString("TextColor", $"{TextColor}");
                xr.WriteElementString("BackColor", $"{BackColor}");
                xr.WriteElementString("Sunday", $"{Sunday}");
                xr.WriteElementString("Saturday", $"{Saturday}");
                xr.WriteElementString("Holiday", $"{Holiday}");
                xr.WriteElementString("Today", $"{Today}");
                xr.WriteElementString("Othersday", $"{Othersday}");
                xr.WriteElementString("MemoMark", $"{MemoMark}");
                xr.WriteElementString("Outline", $"{Outline}");
                xr.WriteElementString("Rokuyou", $"{Rokuyou}");
                xr.WriteElementString("Rokuyou1", $"{Rokuyou1}");
                xr.WriteElementString("Rokuyou2", $"{Rokuyou2}");
                xr.WriteElementString("Rokuyou3", $"{Rokuyou3}");
                xr.WriteElementString("Rokuyou4", $"{Rokuyou4}");
                xr.WriteElementString("Rokuyou5", $"{Rokuyou5}");
                xr.WriteElementString("Rokuyou6", $"{Rokuyou6}");
                xr.WriteElementString("HeadTip", $"{HeadTip}");
                xr.WriteElementString("TextTip", $"{TextTip}");
                xr.WriteElementString("BackTip", $"{BackTip}");
                xr.WriteElementString("Voice", $"{Voice}");
                xr.WriteElementString("Listen", $"{Listen}");
                xr.WriteElementString("Talker", $"{Talker}");
                xr.WriteElementString("LocalCode", LocalCode);
                xr.WriteElementString("CityNo", $"{CityNo}");
                xr.WriteElementString("TaskBarIcon", $"{TaskBarIcon}");
                xr.WriteElementString("Minimized", $"{Minimized}");

                // Other objects write their own elements inside the root before it is closed. On
                // load, GetSettings routes VoiceData and VoiceDlg elements to App.VListen.LoadData
                // and VoiceSetDlg.LoadDlgInfo.
                App.VListen.SaveData(xr);

                ControlLibrary.VoiceSetDlg.SaveDlgInfo(xr);

                // This must come after SaveData and SaveDlgInfo, so that their elements stay
                // inside Settings.
                xr.WriteEndElement();
            }
        }
        catch
        {
            // ignored
        }
    }

    // 設定ファイルを読み込む
    public void LoadSetting()
    {
        // This is the same path that SaveSetting writes.
        String strFname = Path.Combine(App.WorkPath, _strFileName);
        // Any exception here, such as a missing file, malformed XML or a throw inside GetSettings
        // or the voice loaders, switches to LoadRegistry. Values already assigned before the
        // failure are kept, and LoadRegistry overwrites only the values it reads.
        try
        {
            using (XmlReader xr = XmlReader.Create(strFname))
            {
                // The outer loop normally meets just the root element. GetSettings consumes all of
                // its children up to the Settings end tag, and this loop then reads whatever
                // follows.
                while (xr.Read())
                {
                    if (xr.NodeType == XmlNodeType.Element)
                    {
                        GetSettings(xr);
                    }
                }
            }
        }
        catch
        {
            LoadRegistry();
        }
    }

    /// <summary>
    /// Reads forward from the current node until the Settings end tag or the end of input. Elements
    /// whose names match no case are passed over, so their properties keep their current values.
    /// </summary>
    void GetSettings(XmlReader reader)
    {
        while (reader.Read())
        {
            // 終了タグ？
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                // End tags of child elements are ignored; only the root's end tag ends the loop.
                if (reader.Name == "Settings")
                {
                    break;
                }
            }

            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Version":
                        // Each case passes the element's text and the property's current value to
                        // Libs.CheckValue, then stores the result back in the same property.
                        Version = Libs.CheckValue(reader.ReadString(), Version);
                        break;
                    // A file that names the main window's placement WindowPlacement still restores
                    // MainWindow.
                    case "WindowPlacement":
                        MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow);
                        break;
                    case "MainWindow":
                        MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow);
                        break;
                    case "SettingDlg":
                        SettingDlg = Libs.CheckValue(reader.ReadString(), SettingDlg);
                        break;
                    case "MemoDlg":
                        MemoDlg = Libs.CheckValue(reader.ReadString(), MemoDlg);
                        break;
                    case "Win6Hour":
                        Win6Hour = Libs.CheckValue(reader.ReadString(), Win6Hour);
                        break;
                    case "FontName":
                        FontName = Libs.CheckValue(reader.ReadString(), FontName);
                        break;
                    case "SubWindow":
                        SubWindow = Libs.CheckValue(reader.ReadString(), SubWindow);
                        break;
                    case "DispAngle":
                        DispAngle = Libs.CheckValue(reader.ReadString(), DispAngle);
                        break;
                    case "DispZoom":
                        DispZoom = Libs.CheckValue(reader.ReadString(), DispZoom);
                        break;
                    case "PointX":
                        PointX = Libs.CheckValue(reader.ReadString(), PointX);
                        break;
                    case "PointY":
                        PointY = Libs.CheckValue(reader.ReadString(), PointY);
                        break;
                    case "Angle":
                        Angle = Libs.CheckValue(reader.ReadString(), Angle);
                        break;
                    case "DispRate":
                        DispRate = Libs.CheckValue(reader.ReadString(), DispRate);
                        break;
                    case "Boundary":
                        Boundary = Libs.CheckValue(reader.ReadString(), Boundary);
                        break;
                    case "SecDisplay":
                        SecDisplay = Libs.CheckValue(reader.ReadString(), SecDisplay);
                        break;
                    case "OverDays":
                        OverDays = Libs.CheckValue(reader.ReadString(), OverDays);
                        break;
                    case "StartWeek":
                        StartWeek = Libs.CheckValue(reader.ReadString(), StartWeek);
                        break;
                    case "TextColor":
                        TextColor = Libs.CheckValue(reader.ReadString(), TextColor);
                        break;
                    case "BackColor":
                        BackColor = Libs.CheckValue(reader.ReadString(), BackColor);
                        break;
                    case "Sunday":
                        Sunday = Libs.CheckValue(reader.ReadString(), Sunday);
                        break;
                    case "Saturday":
                        Saturday = Libs.CheckValue(reader.ReadString(), Saturday);
                        break;
                    case "Holiday":
                        Holiday = Libs.CheckValue(reader.ReadString(), Holiday);
                        break;
                    case "Today":
                        Today = Libs.CheckValue(reader.ReadString(), Today);
                        break;
                    case "Othersday":
                        Othersday = Libs.CheckValue(reader.ReadString(), Othersday);
                        break;
                    case "MemoMark":
                        MemoMark = Libs.CheckValue(reader.ReadString(), MemoMark);
                        break;
                    case "Outline":
                        Outline = Libs.CheckValue(reader.ReadString(), Outline);
                        break;
                    case "Rokuyou":
                        Rokuyou = Libs.CheckValue(reader.ReadString(), Rokuyou);
                        break;
                    case "Rokuyou1":
                        Rokuyou1 = Libs.CheckValue(reader.ReadString(), Rokuyou1);
                        break;
                    case "Rokuyou2":
                        Rokuyou2 = Libs.CheckValue(reader.ReadString(), Rokuyou2);
                        break;
                    case "Rokuyou3":
                        Rokuyou3 = Libs.CheckValue(reader.ReadString(), Rokuyou3);
                        break;
                    case "Rokuyou4":
                        Rokuyou4 = Libs.CheckValue(reader.ReadString(), Rokuyou4);
                        break;
                    case "Rokuyou5":
                        Rokuyou5 = Libs.CheckValue(reader.ReadString(), Rokuyou5);
                        break;
                    case "Rokuyou6":
                        Rokuyou6 = Libs.CheckValue(reader.ReadString(), Rokuyou6);
                        break;
                    case "HeadTip":
                        HeadTip = Libs.CheckValue(reader.ReadString(), HeadTip);
                        break;
                    case "TextTip":
                        TextTip = Libs.CheckValue(reader.ReadString(), TextTip);
                        break;
                    case "BackTip":
                        BackTip = Libs.CheckValue(reader.ReadString(), BackTip);
                        break;
                    case "Voice":
                        Voice = Libs.CheckValue(reader.ReadString(), Voice);
                        break;
                    case "Listen":
                        Listen = Libs.CheckValue(reader.ReadString(), Listen);
                        break;
                    case "Talker":
                        Talker = Libs.CheckValue(reader.ReadString(), Talker);
                        break;
                    case "LocalCode":
                        LocalCode = Libs.CheckValue(reader.ReadString(), LocalCode);
                        break;
                    case "CityNo":
                        CityNo = Libs.CheckValue(reader.ReadString(), CityNo);
                        break;
                    case "TaskBarIcon":
                        TaskBarIcon = Libs.CheckValue(reader.ReadString(), TaskBarIcon);
                        break;
                    case "Minimized":
                        Minimized = Libs.CheckValue(reader.ReadString(), Minimized);
                        break;
                    case "VoiceData":
                        // ReadString is not called for this element. The reader is left on the
                        // VoiceData start tag for App.VListen.LoadData, and this loop continues
                        // from wherever that method leaves the reader.
                        if ( reader.NodeType != XmlNodeType.EndElement)
                        {
                            App.VListen.LoadData(reader);
                        }
                        break;
                    // This works the same way as VoiceData: VoiceSetDlg.LoadDlgInfo reads the
                    // element starting from its start tag.
                    case "VoiceDlg":
                        if ( reader.NodeType != XmlNodeType.EndElement)
                        {
                            ControlLibrary.VoiceSetDlg.LoadDlgInfo(reader);
                        }
                        break;
                }
            }
        }
    }
}
