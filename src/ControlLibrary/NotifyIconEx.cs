/*
 * Puts an application icon in the notification area using the Windows Forms tray icon and shows a
 * WPF ContextMenu on right-click, bridging the two UI stacks. The icon is read from a WPF resource
 * URI, and Dispose hides and then releases it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace NotifyIconMsg
{
    /// <summary>
    /// バルーンのアイコン
    /// </summary>
    public enum ToolTipIconEx
    {
        /// <summary>
        /// Keeps the Forms value so ShowBalloonTip can cast straight back to ToolTipIcon.
        /// </summary>
        Info = Forms.ToolTipIcon.Info,
    }

    /// <summary>
    /// タスクトレイのアイコン。右クリックで WPF の ContextMenu を開く
    /// </summary>
    public class NotifyIconEx : IDisposable
    {
        private readonly Forms.NotifyIcon _icon;
        private readonly ContextMenu _menu;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public NotifyIconEx(Uri icon, string text, ContextMenu menu)
        {
            _menu = menu;
            using var stream = Application.GetResourceStream(icon).Stream;
            // Text of 64 characters or more is cut to its first 63; a 70-character text keeps
            // characters 0 through 62.
            _icon = new Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(stream),
                Text = text.Length < 64 ? text : text.Substring(0, 63),
                Visible = true,
            };
            _icon.MouseUp += (s, e) =>
            {
                if (e.Button != Forms.MouseButtons.Right || _menu == null) return;
                // メニューの外をクリックした時に閉じるよう、先にアプリを前面にする
                var main = Application.Current?.MainWindow;
                if (main != null) SetForegroundWindow(new WindowInteropHelper(main).Handle);
                _menu.Placement = PlacementMode.MousePoint;
                _menu.IsOpen = true;
            };
        }

        public void ShowBalloonTip(int timeout, string title, string text, ToolTipIconEx icon)
        {
            _icon.ShowBalloonTip(timeout, title, text, (Forms.ToolTipIcon)icon);
        }

        public void Dispose()
        {
            _icon.Visible = false;
            _icon.Dispose();
        }
    }
}
