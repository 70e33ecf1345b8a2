/*
 * A WPF user control that shows one day's forecast as four time-slot columns, read from
 * App.Weather.Local.vDays using the day number No. The constructor applies the starting scale and
 * the read-aloud cues, and SetData must then be called to fill the columns, colour each slot and
 * enable or disable the previous and next buttons. Buttons and arrow keys pass the adjacent day
 * number to App.Weather6.Create, and the close button raises EventClose. Clicking a slot image
 * speaks the description that SetData stored, and the hour buttons open a forecast web page with
 * the shell.
 */
using ControlLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FlipCalendar
{
	/// <summary>
	/// ctrl6hour.xaml の相互作用ロジック
	/// </summary>
	public partial class Ctrl6HourDay : UserControl
	{
		/*****************************************************************************************/
		/*							定数定義														 */
		/*****************************************************************************************/
		// 拡大率一覧
		private const double MAX_SCALE = 2.0;
		/// <summary>
		/// The scale is accepted only from 0.5 to 2.0 inclusive, and each Scale call moves it by
		/// 0.01, so going from 1.0 to 2.0 takes about 100 steps.
		/// </summary>
		private const double MIN_SCALE = 0.5;
		private const double STEP_RATE = 0.01;

		// 単位
		private string TEMPERA { get { return "℃"; } }
		/// <summary>
		/// Unit suffixes are appended straight to the raw values, for example a temperature of 12
		/// shows as 12℃.
		/// </summary>
		private string MILLIME { get { return "mm"; } }
		private string WNSPEED { get { return "m/s"; } }
		private string PERCENT { get { return "％"; } }

		/*****************************************************************************************/
		/*							メンバ変数定義													 */
		/*****************************************************************************************/
		public int No { get; private set; }
        public event EventHandler EventClose;

		/// <summary>
		/// Each slot description is stored at index 0 to 3, matching img1 to img4. Entries stay
		/// null until SetData runs, and image_MouseDown skips null or empty entries.
		/// </summary>
		private string[] _descri = new string[4];		// 説明分
		/// <summary>
		/// Rate mirrors scale.ScaleX only after SetScale accepts a value. If the constructor's rate
		/// is out of range, Rate stays 1.0.
		/// </summary>
		public double Rate { get; private set; } = 1.0;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="no">日番号</param>
		/// <param name="rate">拡大率</param>
		public Ctrl6HourDay(int no, double rate)
		{
			InitializeComponent();

			No = no;

			SetScale(rate);
			SetVoice();

			// From day 3 onward the hourly buttons are hidden. HourButton_Click only builds page
			// anchors for days 1 and 2, and day 0 opens the page with no anchor.
			if (2 < No)
			{
				Hour3.Visibility = Hour1.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// データ表示
		/// </summary>
		public void SetData()
		{
			// No is used directly as an index into vDays, and each day's v6Hours is read at
			// indexes 0 to 3, so both must exist.
			WEATHER1DAY wth = App.Weather.Local.vDays[No];
			TitleDay(title, wth.date);
			city.Text = App.Weather.City;

			// idx moves from 0 to 3. Each of the four identical blocks below fills one column, and
			// only the control names differ.
			int idx = 0;

			/*****************************************************************************************/
			SetImage(img1, wth.v6Hours[idx].imageUrl);
			weather1.Text = wth.v6Hours[idx].forecast;
			deg1.Text = wth.v6Hours[idx].temperat + TEMPERA;
			rain1.Text = wth.v6Hours[idx].rain + PERCENT;
			airf1.Text = wth.v6Hours[idx].rainfall + MILLIME;
			humi1.Text = wth.v6Hours[idx].humidity + PERCENT;
			SetImage(wind_im1, wth.v6Hours[idx].windUrl);
			wind1.Text = wth.v6Hours[idx].wind;
			speed1.Text = wth.v6Hours[idx].airflow + WNSPEED;
			_descri[idx] = wth.v6Hours[idx].descri;
			++idx;

			/*****************************************************************************************/
			SetImage(img2, wth.v6Hours[idx].imageUrl);
			weather2.Text = wth.v6Hours[idx].forecast;
			deg2.Text = wth.v6Hours[idx].temperat + TEMPERA;
			rain2.Text = wth.v6Hours[idx].rain + PERCENT;
			airf2.Text = wth.v6Hours[idx].rainfall + MILLIME;
			humi2.Text = wth.v6Hours[idx].humidity + PERCENT;
			SetImage(wind_im2, wth.v6Hours[idx].windUrl);
			wind2.Text = wth.v6Hours[idx].wind;
			speed2.Text = wth.v6Hours[idx].airflow + WNSPEED;
			_descri[idx] = wth.v6Hours[idx].descri;
			++idx;

			/*****************************************************************************************/
			SetImage(img3, wth.v6Hours[idx].imageUrl);
			weather3.Text = wth.v6Hours[idx].forecast;
			deg3.Text = wth.v6Hours[idx].temperat + TEMPERA;
			rain3.Text = wth.v6Hours[idx].rain + PERCENT;
			airf3.Text = wth.v6Hours[idx].rainfall + MILLIME;
			humi3.Text = wth.v6Hours[idx].humidity + PERCENT;
			SetImage(wind_im3, wth.v6Hours[idx].windUrl);
			wind3.Text = wth.v6Hours[idx].wind;
			speed3.Text = wth.v6Hours[idx].airflow + WNSPEED;
			_descri[idx] = wth.v6Hours[idx].descri;
			++idx;

			/*****************************************************************************************/
			SetImage(img4, wth.v6Hours[idx].imageUrl);
			weather4.Text = wth.v6Hours[idx].forecast;
			deg4.Text = wth.v6Hours[idx].temperat + TEMPERA;
			rain4.Text = wth.v6Hours[idx].rain + PERCENT;
			airf4.Text = wth.v6Hours[idx].rainfall + MILLIME;
			humi4.Text = wth.v6Hours[idx].humidity + PERCENT;
			SetImage(wind_im4, wth.v6Hours[idx].windUrl);
			wind4.Text = wth.v6Hours[idx].wind;
			speed4.Text = wth.v6Hours[idx].airflow + WNSPEED;
			_descri[idx] = wth.v6Hours[idx].descri;

			/*****************************************************************************************/
			var brush = App._Theme.DarkMode ? Brushes.White : Brushes.Black;
			var brD = Brushes.LightGray;
			weather1.Foreground = tim1.Foreground = deg1.Foreground = rain1.Foreground = airf1.Foreground = humi1.Foreground = wind1.Foreground = speed1.Foreground = wth.v6Hours[0].disable ? brD : brush;
			weather2.Foreground = tim2.Foreground = deg2.Foreground = rain2.Foreground = airf2.Foreground = humi2.Foreground = wind2.Foreground = speed2.Foreground = wth.v6Hours[1].disable ? brD : brush;
			weather3.Foreground = tim3.Foreground = deg3.Foreground = rain3.Foreground = airf3.Foreground = humi3.Foreground = wind3.Foreground = speed3.Foreground = wth.v6Hours[2].disable ? brD : brush;
			weather4.Foreground = tim4.Foreground = deg4.Foreground = rain4.Foreground = airf4.Foreground = humi4.Foreground = wind4.Foreground = speed4.Foreground = wth.v6Hours[3].disable ? brD : brush;

			// There is no day before day 0, so Before is enabled only when No is greater than 0.
			Before.IsEnabled = 0 < No;

			// The next day is fetched through GetWeather1Day, not vDays. After is disabled when
			// that day is missing or its first slot is disabled, for example on the last day held.
			wth = App.Weather.GetWeather1Day(No + 1);
			if (wth == null || wth.get6Hour(0).disable)
			{
				After.IsEnabled = false;
			}
			else
			{
				After.IsEnabled = true;
			}
		}

		/// <summary>
		/// 読み上げ
		/// </summary>
		public void SetVoice()
		{
			if (App.VTalk.Talk)
			{
				ToolTip tt = new ToolTip();
				tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
				tt.Content = "読み上げ";

				img1.Cursor = img2.Cursor = img3.Cursor = img4.Cursor = Cursors.Hand;
				img1.ToolTip = img2.ToolTip = img3.ToolTip = img4.ToolTip = tt;
			}
			else
			{
				img1.Cursor = img2.Cursor = img3.Cursor = img4.Cursor = Cursors.Arrow;
				img1.ToolTip = img2.ToolTip = img3.ToolTip = img4.ToolTip = null;
			}
		}

		/// <summary>
		/// 左右キーイベント処理
		/// </summary>
		/// <param name="e"></param>
		public void LeftRightKey(KeyEventArgs e)
		{
			// The key is routed through the click handler, which returns when the button is
			// disabled. Pressing Left on day 0 only calls Before.on(), yet the key is still marked
			// handled.
			if (Key.Left == e.Key)
			{
				Before.on();
				BeforeDay_Click(this, new RoutedEventArgs());
				e.Handled = true;
			}

			if (Key.Right == e.Key)
			{
				After.on();
				AfterDay_Click(this, new RoutedEventArgs());
				e.Handled = true;
			}
		}
		/// <summary>
		/// 拡大率設定
		/// </summary>
		/// <param name="up"></param>
		public void Scale(bool up, bool reset = false)
		{
			// A reset always returns to 1.0. Otherwise the new value is the current ScaleX plus or
			// minus 0.01, so at 2.0 a step up gives 2.01, which SetScale rejects, and the scale
			// stays put.
			double rate = 1.0;
			if (!reset)
			{
				rate = scale.ScaleX;
				rate += up ? STEP_RATE : -(STEP_RATE);
			}
			SetScale(rate);
		}
		/// <summary>
		/// 拡大率設定
		/// </summary>
		/// <param name="rate"></param>
		private void SetScale(double rate)
		{
			// An out-of-range value is dropped silently, so the previous scale and Rate are kept.
			if (rate < MIN_SCALE || MAX_SCALE < rate)
			{
				return;
			}

			scale.ScaleX = Rate = rate;
			scale.ScaleY = rate;
		}

		/// <summary>
		/// 前日へ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BeforeDay_Click(object sender, RoutedEventArgs e)
		{
			// This guard is needed because LeftRightKey calls the handler directly, bypassing the
			// button's own disabled state.
			if (!Before.IsEnabled)
			{
				return;
			}

			App.Weather6.Create(No - 1);
		}
		/// <summary>
		/// 翌日
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AfterDay_Click(object sender, RoutedEventArgs e)
		{
			if (!After.IsEnabled)
			{
				return;
			}

			App.Weather6.Create(No + 1);
		}
		/// <summary>
		/// 閉じる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
            EventClose?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// 時間別予報ボタン押下時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HourButton_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (null == btn)
			{
				return;
			}

			// The page name and an optional anchor are appended to the local base URL. No 1 adds
			// the tomorrow anchor, No 2 adds the day-after anchor, and other days add none.
			// UseShellExecute lets the shell open the URL, and any failure is swallowed.
			string url = App.Weather.GetLocalUrl();

			try
			{
				if ("Hour1" == btn.Name)
				{
					string sub = string.Empty;
					if (1 == No)
					{
						sub = "#forecast-point-1h-tomorrow";
					}
					if (2 == No)
					{
						sub = "#forecast-point-1h-dayaftertomorrow";
					}

					Process.Start(new ProcessStartInfo(url + "1hour.html" + sub) { UseShellExecute = true });
				}
				if ("Hour3" == btn.Name)
				{
					string sub = string.Empty;
					if (1 == No)
					{
						sub = "#forecast-point-3h-tomorrow";
					}
					if (2 == No)
					{
						sub = "#forecast-point-3h-dayaftertomorrow";
					}

					Process.Start(new ProcessStartInfo(url + "3hours.html" + sub) { UseShellExecute = true });
				}
			}
			catch { }
		}

		/// <summary>
		/// 読み上げ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Image img = sender as Image;
			if (null == img)
			{
				return;
			}

			// The index stays -1 for an unrecognised image name, so nothing is spoken in that
			// case.
			int index = -1;
			if ("img1" == img.Name)
			{
				index = 0;
			}
			if ("img2" == img.Name)
			{
				index = 1;
			}
			if ("img3" == img.Name)
			{
				index = 2;
			}
			if ("img4" == img.Name)
			{
				index = 3;
			}

			if (0 <= index && null != _descri[index] && 0 < _descri[index].Length)
			{
				// 天気説明を読み上げ
				App.Voice(_descri[index]);
			}
		}

		/// <summary>
		/// 画像セット
		/// </summary>
		/// <param name="img"></param>
		/// <param name="url"></param>
		private void SetImage(Image img, string url)
		{
			// A null or empty URL, or one that Uri cannot parse, returns early and leaves the
			// image's previous Source in place.
			if (string.IsNullOrEmpty(url))
			{
				return;
			}

			BitmapImage bmi = new BitmapImage();
			try
			{
				bmi.BeginInit();
				bmi.UriSource = new Uri(url);
				bmi.EndInit();
			}
			catch (Exception)
			{
				return;
			}
			img.Source = bmi;
		}

		/// <summary>
		/// 日付を休日対応
		/// </summary>
		/// <param name="block"></param>
		/// <param name="dt"></param>
		private async void TitleDay(TextBlock block, DateTime dt)
		{
			// The method is async void, so SetData does not wait for it. The Inlines are cleared
			// at once, but the new Runs are added only after the holiday lookup completes.
			block.Inlines.Clear();

			bool ishld = await Anniversary.isHoliday(dt);
			// DayOfWeek gives 0 for Sunday and 6 for Saturday. A holiday or Sunday shows its
			// weekday in red and a plain Saturday in blue, so a Saturday that is also a holiday
			// shows red. Other days are written as a single uncoloured Run.
			int dw = (int)dt.DayOfWeek;
			if (ishld || 0 == dw || 6 == dw)
			{
				block.Inlines.Add(new Run(dt.ToString("M月d日(")));

				if (ishld || 0 == dw)
				{
					block.Inlines.Add(new Run(dt.ToString("ddd")) { Foreground = Brushes.Red });
				}
				else
				{
					block.Inlines.Add(new Run(dt.ToString("ddd")) { Foreground = Brushes.Blue });
				}
				block.Inlines.Add(new Run(")"));
			}
			else
			{
				block.Inlines.Add(new Run(dt.ToString("M月d日(ddd)")));
			}
		}
	}
}
