/*
 * Tracks whether Windows apps should use the light or dark theme and, on request, paints a WPF
 * window's title bar to match. Setup stores the fixed-light and round-corner flags and does the
 * first read. CheckTheme is meant to be fed each window message, and it repeats the same read and
 * title-bar update when the color-set setting changes, reusing the flags Setup saved. DllHook and
 * DllFree are static and set process-wide menu theming apart from any instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace ControlLibrary
{
    /// <summary>
    /// Windows のアプリテーマ(ライト/ダーク)への追従
    /// </summary>
    public class ColorTheme
    {
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_ROUND = 2;
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private bool _fixedLight;
        private bool _roundCorner;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
        [DllImport("uxtheme.dll", EntryPoint = "#135")]
        private static extern int SetPreferredAppMode(int appMode);
        [DllImport("uxtheme.dll", EntryPoint = "#136")]
        private static extern void FlushMenuThemes();

        /// <summary>
        /// アプリがダークモードの時 true
        /// </summary>
        public bool DarkMode { get; private set; }

        /// <summary>
        /// テーマを読み、window があればそのタイトルバーに当てる
        /// </summary>
        /// <param name="fixedLight">常にライトとして扱う</param>
        /// <param name="titleBar">タイトルバーをテーマに合わせる</param>
        /// <param name="roundCorner">ウインドウの角を丸める</param>
        public void Setup(Window window, bool fixedLight, bool titleBar = false, bool roundCorner = false)
        {
            _fixedLight = fixedLight;
            _roundCorner = roundCorner;
            // When fixedLight is set the registry is not read at all, so DarkMode stays false
            // whatever the system uses.
            DarkMode = !fixedLight && ReadDarkMode();
            if (window != null && titleBar) Apply(window);
        }

        /// <summary>
        /// テーマ変更の通知なら読み直して true
        /// </summary>
        public bool CheckTheme(Window window, int msg, IntPtr lParam, bool titleBar = false)
        {
            // A settings-change broadcast carries in lParam a pointer to a string naming the
            // changed area; a zero pointer has no name to check, so it is ignored.
            if (msg != WM_SETTINGCHANGE || lParam == IntPtr.Zero) return false;
            if (Marshal.PtrToStringUni(lParam) != "ImmersiveColorSet") return false;

            // Uses the flags stored by Setup; if Setup was never called, _fixedLight is false and
            // the system setting is followed.
            DarkMode = !_fixedLight && ReadDarkMode();
            if (window != null && titleBar) Apply(window);
            return true;
        }

        /// <summary>
        /// プロセスのメニューをダークに対応させる
        /// </summary>
        /// <param name="forceDark">常にダーク</param>
        /// <param name="allowDark">システムの設定に従ってダークを許す</param>
        public static void DllHook(bool forceDark, bool allowDark)
        {
            try
            {
                // forceDark takes precedence over allowDark: (true, any) passes 2, (false, true)
                // passes 1 and (false, false) passes 0.
                SetPreferredAppMode(forceDark ? 2 : allowDark ? 1 : 0);
                FlushMenuThemes();
            }
            catch (EntryPointNotFoundException) { }   // Windows 10 1903 より前
        }

        /// <summary>
        /// DllHook を戻す
        /// </summary>
        public static void DllFree()
        {
            DllHook(false, false);
        }

        private static bool ReadDarkMode()
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            // Only an integer value of 0 means dark; a missing key, a missing value or a
            // non-integer value all count as light.
            return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
        }

        private void Apply(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The handle is zero until the window's native window exists, so an earlier call does
            // nothing; corners are only ever set to round here, never reset.
            if (hwnd == IntPtr.Zero) return;
            int dark = DarkMode ? 1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int));
            if (_roundCorner)
            {
                int round = DWMWCP_ROUND;
                DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref round, sizeof(int));
            }
        }
    }
}
