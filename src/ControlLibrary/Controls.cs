/*
 * WPF controls built in code: an adorner that draws a sort arrow on a column header, a month
 * spinner clamped to 1 through 12, and a font list that shows each name in its own typeface and
 * raises an event on selection. There are also a left/right arrow button with a brief pressed
 * flash and a close button. Each control builds its visual tree in its constructor rather than
 * from a template.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// 並べ替えた列見出しの矢印
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry s_Ascending = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry s_Descending = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
        {
            Direction = dir;
        }

        public ListSortDirection Direction { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The 7-by-4 triangle is placed 15 units in from the right edge and centred
            // vertically; for a header 25 high its top sits at (25 − 5) / 2 = 10.
            var transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Gray, null, Direction == ListSortDirection.Ascending ? s_Ascending : s_Descending);
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// 数値の上下ボタン付き入力(月: 1～12)
    /// </summary>
    public class SpinnerControl : UserControl
    {
        private const decimal Minimum = 1;
        private const decimal Maximum = 12;

        /// <summary>
        /// The coerce callback clamps every assigned value, so typing 20 stores 12, and pressing ▲
        /// at 12 computes 13 and stores 12 again.
        /// </summary>
        public static readonly DependencyProperty MyValueProperty = DependencyProperty.Register("MyValue",
            typeof(decimal), typeof(SpinnerControl),
            new FrameworkPropertyMetadata(Minimum, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, (d, v) => Math.Clamp((decimal)v, Minimum, Maximum)));

        public decimal MyValue
        {
            get => (decimal)GetValue(MyValueProperty);
            set => SetValue(MyValueProperty, value);
        }

        public SpinnerControl()
        {
            var text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            // The text is pushed back to MyValue only when the box loses focus, so partial typing
            // is not coerced keystroke by keystroke.
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(MyValue)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            var up = new RepeatButton { Content = "▲", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "▼", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            // RepeatButton raises Click repeatedly while held, stepping one at a time until the
            // clamp stops it.
            up.Click += (s, e) => MyValue++;
            down.Click += (s, e) => MyValue--;

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            // The buttons are added before the text box so they dock right, and the text box, as
            // the last child, fills the remaining width.
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(text);
            Content = panel;
        }
    }

    /// <summary>
    /// 設定画面のリスト
    /// </summary>
    public class UserListBox : ListBox
    {
    }

    public class FontChangedEventArgs : EventArgs
    {
        public FontChangedEventArgs(FontFamily ff) { FF = ff; }
        public FontFamily FF { get; }
    }

    public delegate void FontChangedEventHandler(object sender, FontChangedEventArgs e);

    /// <summary>
    /// インストールされたフォントの一覧(それぞれの書体で表示)
    /// </summary>
    public class FontListBox : UserControl
    {
        private readonly ListBox _list = new();

        public event FontChangedEventHandler EventFontChanged;

        public FontListBox()
        {
            _list.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            var item = new FrameworkElementFactory(typeof(TextBlock));
            // The empty binding uses the item itself as the font family, so every entry is drawn
            // in the typeface it names.
            item.SetBinding(TextBlock.TextProperty, new Binding(nameof(FontFamily.Source)));
            item.SetBinding(TextBlock.FontFamilyProperty, new Binding());
            item.SetValue(TextBlock.FontSizeProperty, 14.0);
            _list.ItemTemplate = new DataTemplate { VisualTree = item };
            _list.SelectionChanged += (s, e) =>
            {
                // Clearing the selection leaves SelectedItem null, so no event is raised then.
                if (_list.SelectedItem is FontFamily ff) EventFontChanged?.Invoke(this, new FontChangedEventArgs(ff));
            };
            Content = _list;
        }

        public void FirstSelect(string fontName)
        {
            // Matches the family source name exactly and case-sensitively; an unknown name leaves
            // the selection untouched.
            var ff = _list.Items.OfType<FontFamily>().FirstOrDefault(f => f.Source == fontName);
            if (ff == null) return;
            _list.SelectedItem = ff;
            _list.ScrollIntoView(ff);
        }

        public void ChangeTheme(bool dark)
        {
            _list.Background = dark ? new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20)) : SystemColors.WindowBrush;
            _list.Foreground = dark ? Brushes.White : SystemColors.WindowTextBrush;
        }
    }

    /// <summary>
    /// 左右の矢印ボタン
    /// </summary>
    public class ArrowButton : Button
    {
        /// <summary>
        /// The change callback keeps Content in step whenever Direction is set.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction",
            typeof(Dock), typeof(ArrowButton), new PropertyMetadata(Dock.Left, (d, e) => ((ArrowButton)d).SetArrow()));

        public Dock Direction
        {
            get => (Dock)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public ArrowButton()
        {
            // Needed because the default value Dock.Left never fires the change callback, so
            // without this call the button would start with no arrow.
            SetArrow();
        }

        private void SetArrow()
        {
            // Only Dock.Right shows the right arrow; Left, Top and Bottom all show the left one.
            Content = Direction == Dock.Right ? "▶" : "◀";
        }

        /// <summary>
        /// 押された見た目を短い間出す(キー操作の時)
        /// </summary>
        public async void on()
        {
            // Callers get control back at once; full opacity is restored 150 ms later on the
            // dispatcher that made the call.
            Opacity = 0.5;
            await Task.Delay(150);
            Opacity = 1;
        }
    }

    /// <summary>
    /// 閉じる(×)ボタン
    /// </summary>
    public class CrossButton : Button
    {
        public CrossButton()
        {
            Content = "×";
        }
    }
}
