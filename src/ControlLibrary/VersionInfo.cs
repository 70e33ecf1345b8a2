using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// バージョン情報
    /// </summary>
    public class VersionInfo
    {
        public VersionInfo(Assembly asm)
        {
            Version = asm.GetName().Version ?? new Version();
        }

        public string Title { get; set; }
        public Version Version { get; }
        public string VersionStr { get { return Version.ToString(2); } }
        public string VectorUrl { get; set; } = string.Empty;
        public string Copyright { get; set; }
        public ImageSource IconImage { get; set; }
        /// <summary>中央に表示する領域(空ならオーナーの中央)</summary>
        public Rect Field { get; set; } = Rect.Empty;
    }

    /// <summary>
    /// バージョン情報ダイアログ
    /// </summary>
    public class AboutDialog
    {
        private readonly VersionInfo _info;

        public AboutDialog(VersionInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// モーダルで表示する。ウインドウハンドル hwndOwner をオーナーにする
        /// </summary>
        public void ShowDialog(IntPtr hwndOwner, Window owner)
        {
            var link = new Hyperlink(new Run(_info.VectorUrl)) { NavigateUri = new Uri(_info.VectorUrl) };
            link.RequestNavigate += (s, e) =>
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            };
            var ok = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            var text = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
            text.Children.Add(new TextBlock { Text = _info.Title, FontWeight = FontWeights.Bold });
            text.Children.Add(new TextBlock { Text = _info.Copyright, Margin = new Thickness(0, 4, 0, 0) });
            text.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 4, 0, 0) });
            text.Children.Add(ok);
            var panel = new DockPanel { Margin = new Thickness(16) };
            var icon = new Image { Source = _info.IconImage, Width = 48, Height = 48, VerticalAlignment = VerticalAlignment.Top };
            DockPanel.SetDock(icon, Dock.Left);
            panel.Children.Add(icon);
            panel.Children.Add(text);

            var dlg = new Window
            {
                Title = "バージョン情報",
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            ok.Click += (s, e) => dlg.Close();
            new WindowInteropHelper(dlg).Owner = hwndOwner;
            MsgBox.CenterOnField(dlg, _info.Field);
            dlg.ShowDialog();
        }
    }
}
