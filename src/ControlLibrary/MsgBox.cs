/*
 * Builds message dialogs, transient tips and rounded tooltips in code. Show assembles a small
 * modal window with an optional system icon and an OK button, then CenterOnField moves it over a
 * given rectangle once its size is known; without a usable rectangle the window stays centred on
 * its owner. PopupTip shows a dark rounded popup over an element and closes it with a one-shot
 * timer.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;

namespace ControlLibrary
{
    /// <summary>
    /// メッセージボックスと吹き出し
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// モーダルのメッセージボックス(OK のみ)。field があればその中央、無ければオーナーの中央に出す
        /// </summary>
        public static void Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, Rect field = default)
        {
            var dlg = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = owner,
            };
            // IsDefault and IsCancel together let both Enter and Esc close the dialog.
            var ok = new Button { Content = "OK", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0), IsDefault = true, IsCancel = true };
            ok.Click += (s, e) => dlg.Close();

            var body = new DockPanel { Margin = new Thickness(16) };
            // Docking order matters: the OK button docks to the bottom first, the icon docks to
            // the left, and the text block, added last, fills what remains.
            DockPanel.SetDock(ok, Dock.Bottom);
            body.Children.Add(ok);
            var image = IconImage(icon);
            if (image != null)
            {
                var img = new Image { Source = image, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(img, Dock.Left);
                body.Children.Add(img);
            }
            body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, VerticalAlignment = VerticalAlignment.Center });
            dlg.Content = body;

            CenterOnField(dlg, field);
            dlg.ShowDialog();
        }

        /// <summary>
        /// field が空でなければ、表示時にその中央へ置く
        /// </summary>
        internal static void CenterOnField(Window window, Rect field)
        {
            // default(Rect) has zero width and height, so the default argument is rejected here
            // just like Rect.Empty.
            if (field.IsEmpty || field.Width <= 0 || field.Height <= 0) return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Loaded += (s, e) =>
            {
                // Positioned in Loaded because ActualWidth and ActualHeight are known only after
                // layout; for a field at 100,100 sized 400 by 300 and a 200 by 100 window, Left
                // and Top both become 200.
                window.Left = field.X + (field.Width - window.ActualWidth) / 2;
                window.Top = field.Y + (field.Height - window.ActualHeight) / 2;
            };
        }

        private static BitmapSource IconImage(MessageBoxImage icon)
        {
            Icon sys = icon switch
            {
                MessageBoxImage.Error => SystemIcons.Error,
                MessageBoxImage.Warning => SystemIcons.Warning,
                MessageBoxImage.Information => SystemIcons.Information,
                _ => null,
            };
            // Question, None and any other unmatched value map to no icon, so Show adds no image.
            return sys == null ? null : Imaging.CreateBitmapSourceFromHIcon(sys.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// target の上に短い間だけ文字を出す
        /// </summary>
        public static void PopupTip(UIElement target, string text, PlacementMode placement = PlacementMode.Center, int milliseconds = 1500, int fontSize = 14)
        {
            // AllowsTransparency lets the area outside the rounded border show through instead of
            // a filled rectangle.
            var popup = new Popup
            {
                PlacementTarget = target,
                Placement = placement,
                AllowsTransparency = true,
                Child = new Border
                {
                    CornerRadius = new CornerRadius(6),
                    Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x20, 0x20, 0x20)),
                    Padding = new Thickness(12, 6, 12, 6),
                    Child = new TextBlock { Text = text, FontSize = fontSize, Foreground = System.Windows.Media.Brushes.White },
                },
            };
            popup.IsOpen = true;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            // Each call makes its own popup and timer; the timer stops on its first tick, so the
            // tip closes once, after the given milliseconds.
            timer.Tick += (s, e) => { timer.Stop(); popup.IsOpen = false; };
            timer.Start();
        }

        /// <summary>
        /// ツールチップの中身を角の丸い枠に入れる
        /// </summary>
        public static void SetCornerTip(ToolTip tip, UIElement content, Color background)
        {
            // Clearing the tooltip's own background, border and shadow leaves only the rounded
            // Border visible.
            tip.Background = System.Windows.Media.Brushes.Transparent;
            tip.BorderThickness = new Thickness(0);
            tip.HasDropShadow = false;
            tip.Content = new Border
            {
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(background),
                Padding = new Thickness(6),
                Child = content,
            };
        }
    }
}
