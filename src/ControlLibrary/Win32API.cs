using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    /// <summary>
    /// Win32 の WINDOWPLACEMENT (rcNormalPosition を4つの int に展開)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public int ptMinPosition_x;
        public int ptMinPosition_y;
        public int ptMaxPosition_x;
        public int ptMaxPosition_y;
        public int rcNormalPosition_left;
        public int rcNormalPosition_top;
        public int rcNormalPosition_right;
        public int rcNormalPosition_bottom;

        /// <summary>
        /// "length,flags,showCmd,minX,minY,maxX,maxY,L,T,R,B" を読む。読めない時は length が 0
        /// </summary>
        public static WINDOWPLACEMENT CreateFromCsv(string csv)
        {
            var wp = new WINDOWPLACEMENT();
            var v = (csv ?? string.Empty).Split(',');
            var n = new int[11];
            if (v.Length != 11) return wp;
            for (int i = 0; i < 11; i++)
            {
                if (!int.TryParse(v[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n[i])) return wp;
            }
            wp.length = n[0]; wp.flags = n[1]; wp.showCmd = n[2];
            wp.ptMinPosition_x = n[3]; wp.ptMinPosition_y = n[4];
            wp.ptMaxPosition_x = n[5]; wp.ptMaxPosition_y = n[6];
            wp.rcNormalPosition_left = n[7]; wp.rcNormalPosition_top = n[8];
            wp.rcNormalPosition_right = n[9]; wp.rcNormalPosition_bottom = n[10];
            return wp;
        }

        public override string ToString()
        {
            return string.Join(",", length, flags, showCmd, ptMinPosition_x, ptMinPosition_y, ptMaxPosition_x, ptMaxPosition_y,
                rcNormalPosition_left, rcNormalPosition_top, rcNormalPosition_right, rcNormalPosition_bottom);
        }
    }

    /// <summary>
    /// user32 の呼び出し
    /// </summary>
    public static class Win32API
    {
        public enum DpiAwarenessContext
        {
            PER_MONITOR_AWARE_V2 = -4,
        }

        public enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
            SM_DIGITIZER = 94,
        }

        public const int GWL_STYLE = -16;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const int VK_F4 = 0x73;
        public const uint WM_SYSCOMMAND = 0x0112;
        public const int SC_SIZE = 0xF000;
        public const int SC_MOVE = 0xF010;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;
        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int HTCAPTION = 2;
        private const uint MONITOR_DEFAULTTONULL = 0;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int left, top, right, bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor; public RECT rcWork; public uint dwFlags; }

        [DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext", SetLastError = true)]
        private static extern bool _SetProcessDpiAwarenessContext(IntPtr value);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr _GetWindowLongPtr(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr _SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", SetLastError = true)]
        private static extern bool _GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect(ref RECT lprc, uint dwFlags);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        public static bool SetProcessDpiAwarenessContext(DpiAwarenessContext ctx)
        {
            return _SetProcessDpiAwarenessContext(new IntPtr((int)ctx));
        }

        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            return _GetWindowLongPtr(hWnd, nIndex);
        }

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, uint dwNewLong)
        {
            // スタイルは 32bit 値なので符号拡張して渡す
            return _SetWindowLongPtr(hWnd, nIndex, new IntPtr(unchecked((int)dwNewLong)));
        }

        public static int GetSystemMetrics(SystemMetric metric)
        {
            return GetSystemMetrics((int)metric);
        }

        /// <summary>
        /// プライマリモニタの矩形 (デバイスピクセル)
        /// </summary>
        public static Rect GetPrimaryScreen()
        {
            return new Rect(0, 0, GetSystemMetrics(SystemMetric.SM_CXSCREEN), GetSystemMetrics(SystemMetric.SM_CYSCREEN));
        }

        public static bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT placement)
        {
            placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
            return hWnd != IntPtr.Zero && _GetWindowPlacement(hWnd, ref placement);
        }

        /// <summary>
        /// 矩形がいずれかのモニタ上にあれば true。無い時は最も近いモニタの作業領域へ移して false
        /// </summary>
        public static bool CheckScreen(ref int left, ref int top, ref int right, ref int bottom)
        {
            var rc = new RECT { left = left, top = top, right = right, bottom = bottom };
            if (MonitorFromRect(ref rc, MONITOR_DEFAULTTONULL) != IntPtr.Zero) return true;

            var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            if (!GetMonitorInfo(MonitorFromRect(ref rc, MONITOR_DEFAULTTONEAREST), ref info)) return false;
            int w = right - left, h = bottom - top;
            var work = info.rcWork;
            left = Math.Max(work.left, Math.Min(left, work.right - w));
            top = Math.Max(work.top, Math.Min(top, work.bottom - h));
            right = left + w;
            bottom = top + h;
            return false;
        }

        /// <summary>
        /// ウインドウ位置を WINDOWPLACEMENT の CSV にする。取れない時は defaultValue
        /// </summary>
        public static string GetWindowPosition(Window window, string defaultValue = "")
        {
            if (!GetWindowPlacement(new WindowInteropHelper(window).Handle, out WINDOWPLACEMENT wp)) return defaultValue;
            return wp.ToString();
        }

        /// <summary>
        /// GetWindowPosition の CSV からウインドウ位置を戻す
        /// </summary>
        /// <param name="checkScreen">画面外なら最も近いモニタへ移す</param>
        /// <param name="restoreSize">保存したサイズも戻す</param>
        public static void SetWindowPosition(string placement, Window window, bool checkScreen, bool restoreSize)
        {
            var wp = WINDOWPLACEMENT.CreateFromCsv(placement);
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (wp.length == 0 || !GetWindowPlacement(hwnd, out WINDOWPLACEMENT now)) return;

            if (!restoreSize)
            {
                wp.rcNormalPosition_right = wp.rcNormalPosition_left + now.rcNormalPosition_right - now.rcNormalPosition_left;
                wp.rcNormalPosition_bottom = wp.rcNormalPosition_top + now.rcNormalPosition_bottom - now.rcNormalPosition_top;
            }
            if (checkScreen)
                CheckScreen(ref wp.rcNormalPosition_left, ref wp.rcNormalPosition_top, ref wp.rcNormalPosition_right, ref wp.rcNormalPosition_bottom);

            wp.length = Marshal.SizeOf<WINDOWPLACEMENT>();
            wp.flags = 0;
            SetWindowPlacement(hwnd, ref wp);
        }

        /// <summary>
        /// タイトルバーの右クリック (システムメニュー要求) で showMenu を呼ぶ
        /// </summary>
        public static void SystemMenu(Action showMenu, int msg, IntPtr wParam, ref bool handled)
        {
            if (msg != WM_NCRBUTTONUP || wParam.ToInt64() != HTCAPTION) return;
            showMenu();
            handled = true;
        }
    }
}
