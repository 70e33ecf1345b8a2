// Stand-in for the Emoji.Wpf Picker control (the real library is served by no registry here):
// a button that opens a grid of emoji and raises Picked with the chosen one.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Emoji.Wpf
{
    public class EmojiPickedEventArgs : EventArgs
    {
        public EmojiPickedEventArgs(string emoji) { Emoji = emoji; }
        public string Emoji { get; }
    }

    public delegate void EmojiPickedEventHandler(object sender, EmojiPickedEventArgs e);

    public class Picker : StackPanel
    {
        /// <summary>
        /// This stub offers only these 48 fixed emoji in one eight-column grid, unlike Emoji.Wpf,
        /// whose picker lists the library's full emoji set.
        /// </summary>
        private static readonly string[] s_Emoji =
        {
            "😀", "😊", "😂", "😍", "😢", "😡", "😴", "🤔",
            "👍", "👏", "🙏", "💪", "❤", "⭐", "✨", "🎉",
            "🎂", "🎁", "🍰", "🍺", "☕", "🍙", "🍣", "🍜",
            "☀", "☁", "☔", "⛄", "🌸", "🍁", "🎍", "🎄",
            "🏥", "🏫", "🏢", "🏠", "🚃", "🚗", "✈", "⚽",
            "📅", "⏰", "📞", "✉", "💊", "💰", "✅", "⚠",
        };

        public event EmojiPickedEventHandler Picked;

        public Picker()
        {
            var button = new ToggleButton { Content = "😀", Padding = new Thickness(4, 0, 4, 0) };
            var grid = new UniformGrid { Columns = 8 };
            var popup = new Popup { PlacementTarget = button, Placement = PlacementMode.Bottom, StaysOpen = false, Child = new Border { Child = grid, Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) } };
            foreach (string emoji in s_Emoji)
            {
                var item = new Button { Content = emoji, FontSize = 16, Width = 30, Height = 30, Padding = new Thickness(0) };
                item.Click += (s, e) =>
                {
                    popup.IsOpen = false;
                    Picked?.Invoke(this, new EmojiPickedEventArgs(emoji));
                };
                grid.Children.Add(item);
            }
            button.Click += (s, e) => popup.IsOpen = button.IsChecked == true;
            // 開いている間はボタンを押せないようにして、外側クリックで閉じた直後に開き直さない
            popup.Opened += (s, e) => button.IsHitTestVisible = false;
            popup.Closed += (s, e) => { button.IsChecked = false; button.IsHitTestVisible = true; };
            Children.Add(button);
            Children.Add(popup);
        }
    }
}
