/*
 * Edits one memo entry in a dialog. The caller sets xData, which is held by the setColor control,
 * and the colour properties. Loaded copies the memo text and anniversary flag into the controls,
 * and the save button writes them back after checking any "A{...}" alarm time. The window position
 * is restored from settings once the native window exists and is stored back on Closing. A window
 * hook and Alt+Space both open the custom "systemMenu" context menu, and the colour popup follows
 * the expander's state.
 */
using System;
using System.Windows;
using Emoji.Wpf;
using ControlLibrary;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace FlipCalendar
{
	public partial class MemoDlg : Window
	{
		private ColorTheme _Theme = new ColorTheme();
		/// <summary>
		/// Stays false until 200 ms after Loaded or until the first right-button release, whichever
		/// comes first; while it is false, OnMouseRightButtonUp marks the release as handled.
		/// </summary>
		private bool xRightCheck = false;

		/// <summary>コントロール部：タイトル</summary>
		public string xTitle { get { return((string)Label1.Content); } set { Label1.Content = value; } }
		/// <summary>コントロール部：データ部</summary>
		public MemoData xData { get { return (setColor.xData); } set { setColor.xData = value; } }
		/// <summary>コントロール部：文字色</summary>
		public System.Windows.Media.Color xTextColor{ set{ setColor.xTextColor = value;} }
		/// <summary>コントロール部：背景色</summary>
		public System.Windows.Media.Color xBackColor{ set{ setColor.xBackColor = value;} }
		/// <summary>コントロール部：枠色</summary>
		public System.Windows.Media.Color xWakuColor{ set{ setColor.xWakuColor = value;} }

		// メモダイアログ：ハンドル
		private IntPtr Handle { get { return new System.Windows.Interop.WindowInteropHelper(this).Handle; } }
		// メモダイアログ：システムメニュー
		ContextMenu SystemMenu { get { return (Resources["systemMenu"] as ContextMenu); } }

		/// <summary>
		/// コンストラクト
		/// </summary>
		public MemoDlg()
		{
			InitializeComponent();
			this.Loaded += MemoDlg_Loaded;
			popupColor.Closed += new EventHandler(popupColor_Closed);

			// 絵文字
			emojiPicker.Picked += (o, e) => { textBox1.CaretPosition.InsertTextInRun(e.Emoji); };

			// このウインドウ初期表示時
			SourceInitialized += (s, e) =>
			{
				// This runs in SourceInitialized because Handle, read through WindowInteropHelper,
				// is zero until the native window has been created.
				var style = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
				style = style & ~0x00020000u & ~0x00010000u;   // 最小化・最大化ボタン無し
				Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, style);
				Win32API.SetWindowPosition(Properties.Settings.Default.MemoDlg, this, true, false);
			};

			// 終了
			this.Closing += (s, e) =>
			{
				// Writes the current position into the same setting that SourceInitialized reads,
				// so the next dialog opens where this one closed.
				Properties.Settings.Default.MemoDlg = Win32API.GetWindowPosition(this, string.Empty);
			};
		}

		// 読み込み時
		private void MemoDlg_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(this, false, true, true);
			// The hook is added here rather than in the constructor because it needs the native
			// handle. WndProc then sees every message for this window.
			System.Windows.Interop.HwndSource.FromHwnd(Handle).AddHook(WndProc);    //イベントフックを仕掛ける
			System.Windows.Input.Keyboard.Focus(textBox1);
			// Flips the flag 200 ms later without blocking the UI thread, so a right-click release
			// that was still in progress when the dialog opened gets swallowed.
			this.Dispatcher.InvokeAsync(async () =>
			{
				await Task.Delay(200);
				xRightCheck = true;
			});
			// xData must be set before the window loads; if it is null, this line throws.
			textBox1.Text = xData.strMemo;
			checkYear.IsChecked = xData.bAnniversary;
		}

		// ウインドウ移動
		private void Move_Click(object sender, RoutedEventArgs e) { Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, (IntPtr)Win32API.SC_MOVE, IntPtr.Zero); }
		// ウインドウサイズ
		private void Size_Click(object sender, RoutedEventArgs e) { Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, (IntPtr)Win32API.SC_SIZE, IntPtr.Zero); }
		// ウインドウクローズ
		private void Close_Click(object sender, RoutedEventArgs e) { this.Close(); }
		
		// PopUp位置処理
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			// Gives one placement at (0,0) relative to the target, which is the window itself, so
			// the menu opens at the window's top-left corner.
			var p1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
			return new[] { p1 };
		}

		// システムメニュー表示
		private void ShowContextMenu()
		{
			if (SystemMenu == null) return;
			SystemMenu.Placement = PlacementMode.Custom; SystemMenu.CustomPopupPlacementCallback = placePopup;
			SystemMenu.PlacementTarget = this; SystemMenu.IsOpen = true;
		}

		//システムショートカットを使用時のフックを作成
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Alt+Space arrives as a system key, so it is tested through SystemKey. Marking it
			// handled keeps it from going any further.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				ShowContextMenu();
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		// システムメニュー・テーマ変更
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if (_Theme.CheckTheme(this, msg, lParam, true)) handled = true;
			// Always returns zero; whether a message was consumed is reported only through
			// handled.
			return IntPtr.Zero;
		}

		// 表示直後の右クリック無効化
		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			// The first early release also sets the flag, so at most one release is ever
			// swallowed.
			if (!xRightCheck)
			{
				e.Handled = true;
				xRightCheck = true;
			}
		}

		// 保存
		private void button1_Click(object sender, RoutedEventArgs e)
        {
			xData.strMemo = textBox1.Text.TrimEnd();
			// Only the first "A{" is checked. For "会議 A{12:00}", temp is "12:00", which parses, so
			// the save goes ahead. If there is no closing "}", temp stays empty, the parse fails,
			// the warning is shown and the dialog stays open.
			var n = xData.strMemo.IndexOf("A{");
			if (0 <= n)
			{
				n += 2;
				var temp = string.Empty;
				// The "}" that closes the "A{" is searched for from just after it.
				var m = xData.strMemo.IndexOf("}", n);
				if (0 <= m)
				{
					temp = xData.strMemo.Substring(n, m - n);
				}

				if (!DateTime.TryParse(temp, out _))
                {
					MsgBox.Show(this, "アラームの時間指定が誤りです\n例えば、12時0分は A{12:00}です", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}
			xData.bAnniversary = checkYear.IsChecked.Value;
			setColor.Update();
			// Setting DialogResult closes the dialog and reports success to whoever called
			// ShowDialog.
			DialogResult = true;
		}

		// 色設定の展開
		private void expColor_Expanded(object sender, RoutedEventArgs e)
		{
			// The edited text goes into xData even if the dialog is later cancelled.
			xData.strMemo = textBox1.Text.TrimEnd();
			popupColor.IsOpen = true;
		}

		private void expColor_Collapsed(object sender, RoutedEventArgs e)
		{
			popupColor.IsOpen = false;
		}

		private void popupColor_Closed(object sender, EventArgs e)
		{
			// If the mouse is over the expander, the click that closed the popup is left to the
			// expander's own toggle, so this handler does not collapse it a second time.
			var rect = new Rect(expColor.PointToScreen(new Point(0, 0)), expColor.RenderSize);
			var mouse = this.PointToScreen(Mouse.GetPosition(this));
			if (!rect.Contains(mouse)) expColor.IsExpanded = false;
		}
    }
}
