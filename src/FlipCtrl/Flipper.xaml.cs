/*
 * A calendar-day tile that shows a day as a split-flap change between two texts, with an optional
 * memo dot, week and month bars, a weather-image mode and a flat, unsplit view. The Text1 and
 * Text2 dependency properties feed four text blocks: Text1 goes to the outgoing halves and Text2
 * to the incoming halves. Flip loads the new text and starts the Storyboard1 resource. When that
 * finishes, FlipCompleted may swap in the flat view. Flip(DayInfo, n) waits on the dispatcher,
 * applies the day's colours and then flips. _FlipType selects the layout and _Weather blocks
 * flipping.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControlLibrary;

namespace FlipCtrl
{
    public partial class Flipper
    {
        /// <summary>
        /// Milliseconds per stagger step in Flip(DayInfo, n); for example, n = 3 waits 120 ms.
        /// </summary>
        private const int _delay = 40;
        /// <summary>
        /// The default "00" is written by the change callback into textBlockBottom and
        /// textBlockFlipTop.
        /// </summary>
        public static readonly DependencyProperty Text1Property = DependencyProperty.Register("Text1",
            typeof(string), typeof(Flipper), new PropertyMetadata("00", OnText1PropertyChanged));

        /// <summary>
        /// The default "01" goes into textBlockTop and textBlockFlipBottom.
        /// </summary>
        public static readonly DependencyProperty Text2Property = DependencyProperty.Register("Text2",
            typeof(string), typeof(Flipper), new PropertyMetadata("01", OnText2PropertyChanged));

        /// <summary>
        /// Set only after WeatherImage loads an image, and cleared by WeatherOff; while it is true,
        /// Flip returns without doing anything.
        /// </summary>
        private bool _Weather;
        /// <summary>
        /// Each mark exists twice, once at the bottom (…1) and once at the top (…2). Setters update
        /// both copies, while getters read only the second one.
        /// </summary>
        public bool Memo
        {
            get => memo2.Visibility == Visibility.Visible;
            set => memo2.Visibility = memo1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool Week
        {
            get => week2.Visibility == Visibility.Visible;
            set => week2.Visibility = week1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool Month
        {
            get => month2.Visibility == Visibility.Visible;
            set => month2.Visibility = month1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public Brush MemoFill
        {
            get => memo2.Fill;
            set => memo2.Fill = memo1.Fill = value;
        }

        /// <summary>
        /// The week and month bars are lines, so these properties set their Stroke rather than a
        /// Fill.
        /// </summary>
        public Brush WeekFill
        {
            get => week2.Stroke;
            set => week2.Stroke = week1.Stroke = value;
        }

        public Brush MonthFill
        {
            get => month2.Stroke;
            set => month2.Stroke = month1.Stroke = value;
        }

        private double _FlipSize = 1;
        /// <summary>
        /// Setting this goes through ChangeSize, so all the tile's geometry rescales along with it.
        /// </summary>
        public double FlipSize
        {
            get => _FlipSize;
            set => ChangeSize(value);
        }

        /// <summary>
        /// True selects the number layout, and false selects the day-plus-rokuyou layout. _Boundary
        /// true keeps the flap blocks visible after a flip; false switches to Flat.
        /// </summary>
        private bool _FlipType = true;
        private bool _Boundary = true;
        public Flipper()
        {
            InitializeComponent();
            ChangeSize(1);
        }

        /// <summary>
        /// Scales everything from a 110 x 96 base tile with font size 64; at rate 1.5 the tile is
        /// 165 x 144 with font 96. Each bar is 20*rate long; week bars start at x 24 and month bars
        /// at x 66, with one bar at y 84 and one at y 10.
        /// </summary>
        private void ChangeSize(double rate)
        {
            FontSize = 64 * rate;
            Width = 110 * rate;
            Height = 96 * rate;
            // Pushes the flap's second text down by half the tile height (48 at rate 1), so it
            // shows the lower half of its glyphs; the lucky-day layout does not shift it.
            flipHigh.Y = _FlipType ? Height / 2 : 0;
            memo1.Width = memo1.Height = memo2.Width = memo2.Height = 10 * rate;
            week1.X1 = 24 * rate;
            week1.X2 = week1.X1 + (20 * rate);
            week1.Y1 = 84 * rate;
            week1.Y2 = 84 * rate;
            week1.StrokeThickness = 8 * rate;
            week2.X1 = 24 * rate;
            week2.X2 = week2.X1 + (20 * rate);
            week2.Y1 = 10 * rate;
            week2.Y2 = 10 * rate;
            week2.StrokeThickness = 8 * rate;
            month1.X1 = 66 * rate;
            month1.X2 = month1.X1 + (20 * rate);
            month1.Y1 = 84 * rate;
            month1.Y2 = 84 * rate;
            month1.StrokeThickness = 8 * rate;
            month2.X1 = 66 * rate;
            month2.X2 = month2.X1 + (20 * rate);
            month2.Y1 = 10 * rate;
            month2.Y2 = 10 * rate;
            month2.StrokeThickness = 8 * rate;

            _FlipSize = rate;
        }

        /// <summary>
        /// Stores the flag only. It does not restyle or clear the texts as ChangeDisplay does, and
        /// flipHigh keeps its offset until the next ChangeSize.
        /// </summary>
        public void FlipType(bool ftype)
        {
            _FlipType = ftype;
        }

        public void BoundType(bool ftype)
        {
            _Boundary = ftype;
        }

        /// <summary>
        /// A null or empty url leaves the current view as it is. Otherwise the faces are hidden
        /// before loading starts; if the Uri or the image load throws, the panel stays shown but
        /// _Weather stays false.
        /// </summary>
        public void WeatherImage(string url)
        {
            if (string.IsNullOrEmpty(url)) { return; }
            Flat.Visibility = Visibility.Hidden;
            BlockTop.Visibility = Visibility.Hidden;
            BlockBottom.Visibility = Visibility.Hidden;
            BlockFlip.Visibility = Visibility.Hidden;
            Weather.Visibility = Visibility.Visible;
            var image = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new Uri(url);
                image.EndInit();
                Img.Source = image;
                _Weather = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides only the weather panel; the flap blocks reappear on the next Flip.
        /// </summary>
        public void WeatherOff()
        {
            _Weather = false;
            Weather.Visibility = Visibility.Hidden;
        }

        public string Text1
        {
            get => (string) GetValue(Text1Property);
            set => SetValue(Text1Property, value);
        }

        private static void OnText1PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Flipper flipper) { return; }
            flipper.textBlockBottom.Text = (string) e.NewValue;
            flipper.textBlockFlipTop.Text = (string) e.NewValue;
        }

        public string Text2
        {
            get => (string) GetValue(Text2Property);
            set => SetValue(Text2Property, value);
        }

        private static void OnText2PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Flipper flipper) { return; }
            flipper.textBlockTop.Text = (string) e.NewValue;
            flipper.textBlockFlipBottom.Text = (string) e.NewValue;
        }

        /// <summary>
        /// In the number layout the value moves from Text2 to Text1 and day goes into Text2, and
        /// rokuyou is ignored. For example, a tile showing "05" given Flip("06") ends with Text1
        /// "05" and Text2 "06". The other layout writes day and rokuyou straight into the text
        /// blocks, leaving Text1 and Text2 unchanged.
        /// </summary>
        public void Flip(string day, string rokuyou = "")
        {
            if (_Weather) { return; }
            BlockTop.Visibility = Visibility.Visible;
            BlockBottom.Visibility = Visibility.Visible;
            BlockFlip.Visibility = Visibility.Visible;
            Flat.Visibility = Visibility.Hidden;

            if (_FlipType)
            {
                Text1 = Text2;
                Text2 = day;
            }
            else
            {
                textBlockTop.Text = day;
                textBlockFlipBottom.Text = rokuyou;
            }

            if (Resources["Storyboard1"] is System.Windows.Media.Animation.Storyboard story)
            {
                // Removing the handler before adding it leaves exactly one FlipCompleted
                // subscription on the storyboard, however often Flip runs.
                story.Completed -= FlipCompleted;
                story.Completed += FlipCompleted;
                story.Begin();
            }
        }

        /// <summary>
        /// Builds the flat view only when _Boundary is false. The number layout copies Text2. The
        /// other layout copies the day and rokuyou texts and their font sizes.
        /// </summary>
        private void FlipCompleted(
            object sender,
            EventArgs e)
        {
            if (!_Boundary)
            {
                BlockTop.Visibility = Visibility.Hidden;
                BlockBottom.Visibility = Visibility.Hidden;
                BlockFlip.Visibility = Visibility.Hidden;
                Flat.Visibility = Visibility.Visible;
                if (_FlipType)
                {
                    flatRokuyou.Visibility = Visibility.Hidden;
                    flatText.Visibility = Visibility.Visible;
                    flatText.Text = Text2;
                }
                else
                {
                    flatText.Visibility = Visibility.Hidden;
                    flatRokuyou.Visibility = Visibility.Visible;
                    flatRokuyouDay.Text = textBlockTop.Text;
                    flatRokuyouDay.FontSize = textBlockTop.FontSize;
                    flatRokuyouType.Content = textBlockFlipBottom.Text;
                    flatRokuyouType.FontSize = textBlockFlipBottom.FontSize;
                }
            }
        }

        /// <summary>
        /// When sekki is set, it is appended after two spaces; for example, rokuyou "A" with sekki
        /// "B" becomes "A  B". The delay grows with n, so tiles flip one after another.
        /// </summary>
        public void Flip(DayInfo info, int n)
        {
            string day = info.day;
            var rokuyou = info.rokuyou;
            if (!string.IsNullOrEmpty(info.sekki))
            {
                rokuyou += "  " + info.sekki;
            }
            // UIスレッド上
            // 引数付きのデリゲート UIスレッドに任せる
            Dispatcher.InvokeAsync(
                async () =>
                {
                    await Task.Delay(_delay * n);
                    SetColor(info);
                    Flip(day, rokuyou);
                }
            );
        }

        // フォント指定
        public void SetFont(string font)
        {
            // Skipped when the name is empty or already in use, so no new FontFamily is made for
            // it.
            if ((!string.IsNullOrEmpty(font)) && (FontFamily.Source != font))
            {
                FontFamily = new System.Windows.Media.FontFamily(font);
            }
        }

        // 色指定
        public void SetColor(Color text, Color back, Color waku)
        {
            // Fields left unset keep DayInfo's defaults, so the marks keep their current brushes.
            var info = new DayInfo
            {
                text = text,
                back = back,
                waku = waku,
            };
            SetColor(info);
        }

        public void SetColor(DayInfo info)
        {
            // txb is shared by every main text, so all of them get the same readable colour.
            var txb = CheckColor(info.text, info.back);
            flatText.Foreground = txb;
            flatRokuyouDay.Foreground = txb;
            // In the number layout the rokuyou text uses the main colour; otherwise it uses roku,
            // checked against the background.
            flatRokuyouType.Foreground = _FlipType ? txb : CheckColor(info.roku, info.back);
            textBlockTop.Foreground = txb;
            // Copies the colour set just above, so this line must stay after the flatRokuyouType
            // assignment.
            textBlockFlipBottom.Foreground = flatRokuyouType.Foreground;
            // An exactly transparent background also makes the outgoing-half texts transparent.
            if (Colors.Transparent != info.back)
            {
                textBlockBottom.Foreground = txb;
                textBlockFlipTop.Foreground = txb;
            }
            else
            {
                textBlockBottom.Foreground = new SolidColorBrush(Colors.Transparent);
                textBlockFlipTop.Foreground = new SolidColorBrush(Colors.Transparent);
            }
            var bb = new SolidColorBrush(info.back);
            Weather.Background = bb;
            Flat.Background = bb;
            BlockTop.Background = bb;
            BlockFlip.Background = bb;
            BlockBottom.Background = bb;
            var wb = new SolidColorBrush(info.waku);
            Weather.BorderBrush = wb;
            Flat.BorderBrush = wb;
            BlockTop.BorderBrush = wb;
            BlockFlip.BorderBrush = wb;
            BlockBottom.BorderBrush = wb;

            // An all-zero ARGB is the "leave unchanged" value that DayInfo's constructor sets.
            // Colors.Transparent is a different value, so it does not count as unchanged.
            if (Color.FromArgb(0, 0, 0, 0) != info.mark)
            {
                MemoFill = CheckColor(info.mark, info.back);
            }
            if (Color.FromArgb(0, 0, 0, 0) != info.week)
            {
                WeekFill = CheckColor(info.week, info.back);
            }
            if (Color.FromArgb(0, 0, 0, 0) != info.month)
            {
                MonthFill = CheckColor(info.month, info.back);
            }
        }

        /// <summary>
        /// A transparent front gives white. A front that is not near the background is used as is;
        /// otherwise the inverted background colour is used instead.
        /// </summary>
        private Brush CheckColor(Color front, Color back)
        {
            if (Colors.Transparent == front) //透明
            {
                return new SolidColorBrush(Colors.White);
            }
            else
            {
                if (!ColorCheck.NearColor(front, back))
                {
                    return new SolidColorBrush(front);
                }
                else
                {
                    return new SolidColorBrush(ColorCheck.Inverted(back));
                }
            }
        }

        public void Display(bool disp)
        {
            LayoutRoot.Visibility = disp ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Returns when the layout is unchanged, so calling it with a new rate alone does not
        /// restyle anything. All texts are cleared so that strings from the old layout never show
        /// in the new styles. The number layout uses 64*rate everywhere and shifts flipHigh by
        /// 48*rate, half of the 96*rate height. The other layout uses 30*rate for the upper texts
        /// and 20*rate for the lower ones, with no shift.
        /// </summary>
        public void ChangeDisplay(bool fType, double rate = 1)
        {
            if (_FlipType == fType) { return; }
            _FlipType = fType;
            Text1 = Text2 = string.Empty;
            textBlockTop.Text = textBlockFlipBottom.Text = string.Empty;
            if (_FlipType)
            {
                textBlockBottom.Style = textBlockFlipBottom.Style = FindResource("TextStyle1") as Style;
                textBlockFlipTop.Style = textBlockTop.Style = FindResource("TextStyle1") as Style;
                textBlockBottom.FontSize = textBlockFlipBottom.FontSize = textBlockFlipTop.FontSize = textBlockTop.FontSize = 64 * rate;
                flipHigh.Y = 48 * rate;
            }
            else
            {
                textBlockTop.Style = textBlockFlipTop.Style = FindResource("TextStyle3") as Style;
                textBlockBottom.Style = textBlockFlipBottom.Style = FindResource("TextStyle2") as Style;
                textBlockTop.FontSize = textBlockFlipTop.FontSize = 30 * rate;
                textBlockBottom.FontSize = textBlockFlipBottom.FontSize = 20 * rate;
                flipHigh.Y = 0;
            }
        }

        /// <summary>
        /// Raised from memo_MouseDown, which marks the event handled so it stops travelling further
        /// up the element tree.
        /// </summary>
        public event EventHandler MemoMarkClick;
        private void memo_MouseDown(
            object sender,
            MouseButtonEventArgs e)
        {
            e.Handled = true;
            MemoMarkClick?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Opens the tile's ToolTip on touch release and closes it 2 seconds later. Returns when
        /// ToolTip is not a ToolTip object, for example when it is plain text.
        /// </summary>
        private void flip_TouchUp(
            object sender,
            TouchEventArgs e)
        {
            if (ToolTip is not ToolTip tip) { return; }
            tip.PlacementTarget = this;
            tip.IsOpen = true;
            Dispatcher.InvokeAsync(
                async () =>
                {
                    await Task.Delay(2000);
                    tip.IsOpen = false;
                }
            );
        }
    }

    /// <summary>
    /// Colours and texts for one day. text, back, waku and roku are read by SetColor, while mark,
    /// week and month start as all-zero, meaning "keep the current brush".
    /// </summary>
    public class DayInfo
    {
        public DayInfo()
        {
            week = month = mark = Color.FromArgb(0, 0, 0, 0);
        }

        public Color text;
        public Color back;
        public Color waku;
        public Color roku;
        public Color week;
        public Color month;
        public Color mark;

        /// <summary>
        /// day becomes the main text, and rokuyou and sekki are joined for the lower line; name is
        /// not read in this code.
        /// </summary>
        public string day;
        public string name;
        public string rokuyou;
        public string sekki;
    }
}
