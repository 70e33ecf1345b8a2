/*
 * Shows the application's memo list in a grid list view, where the user can edit, delete, sort and
 * convert memos to or from .ics calendar files; changes go back to App.MemoList only when OK is
 * pressed. The constructor builds MemoCollection from App.MemoList, and btnOk_Click rebuilds
 * App.MemoList from it and sets App.MemoUpdate. Edit, delete and import find entries by their
 * nDate key through Search, which Replace and Delete share. A window-procedure hook added on load
 * sends system-menu and theme messages to ShowContextMenu and ChangeTheme. DateConverter and
 * MemoConverter format the date and memo text for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Documents;
using ControlLibrary;
using System.IO;
using Microsoft.Win32;

namespace FlipCalendar
{
	public partial class MemoListDlg : Window
	{
		/// <summary>
		/// Working list that the dialog edits. Entries are keyed by nDate, and Search returns the
		/// first entry whose key matches.
		/// </summary>
		public ObservableCollection<MemoData> MemoCollection { get; private set; } = new ObservableCollection<MemoData>();

		ColorTheme _Theme = new ColorTheme();
		/// <summary>
		/// Header of the column currently sorted and the arrow adorner drawn on it; both stay null
		/// until the first SortClick, which always sets them together.
		/// </summary>
		GridViewColumnHeader _CurSortCol;
		SortAdorner _CurAdorner;

		/// <summary>
		/// Used by Memolist_SizeChanged to size the second column.
		/// </summary>
		private const double LIST_VIEW_COLUMN_MARGIN = 4;
		private const double LIST_VIEW_COLUMN_MIN_WIDTH = 200;

		/// <summary>
		/// Style index and bits cleared in SourceInitialized to remove the title bar's minimize and
		/// maximize buttons.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const uint WS_MINIMIZEBOX = 0x00020000;
		private const uint WS_MAXIMIZEBOX = 0x00010000;
		/// <summary>
		/// WM_SYSCOMMAND with SC_MOVE or SC_SIZE starts the same keyboard-driven move or resize as
		/// the standard system menu, for the custom menu's items.
		/// </summary>
		private const uint WM_SYSCOMMAND = 0x0112;
		private const int SC_MOVE = 0xF010;
		private const int SC_SIZE = 0xF000;

		/// <summary>
		/// The handle is IntPtr.Zero until the native window exists, so it is only used from
		/// SourceInitialized onward.
		/// </summary>
		private IntPtr Handle => new WindowInteropHelper(this).Handle;
		/// <summary>
		/// Null when the resource is missing or is not a ContextMenu, which ShowContextMenu checks.
		/// </summary>
		private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

		public MemoListDlg()
		{
			// 予定追加
			MemoCollection.Clear();
			// Filled before InitializeComponent, so the list already holds every memo when Loaded
			// runs.
			foreach (var memo in App.MemoList)
			{
				MemoCollection.Add(new MemoData(memo));
			}

			InitializeComponent();

			this.Loaded += MemoListDlg_Loaded;

			// SourceInitialized is the first point where the native handle exists, so the window
			// style can only be changed here.
			this.SourceInitialized += (s, e) =>
			{
				uint value = (uint)Win32API.GetWindowLongPtr(this.Handle, GWL_STYLE);

				// Disable window's buttons.
				value &= ~(WS_MINIMIZEBOX);		// 最小化ボタン
				value &= ~(WS_MAXIMIZEBOX);		// 最大化ボタン

				// Apply.
				Win32API.SetWindowLongPtr(this.Handle, GWL_STYLE, value);
			};
		}

		// メインウインドウのロード完了
		void MemoListDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// Setup must run before ChangeTheme, which reads _Theme.DarkMode.
			_Theme.Setup(this, false, true, true);
			ChangeTheme(_Theme.DarkMode);

			// WndProcフック
			HwndSource.FromHwnd(Handle).AddHook(WndProc);

			// Nothing is selected yet; Memolist_SelectionChanged enables these once rows are
			// chosen.
			btnDel.IsEnabled = false;
			btnRep.IsEnabled = false;

			// 最後の項目を表示
			int total = Memolist.Items.Count;
			// With more than 6 rows, scroll so the last one shows, e.g. 10 rows scroll to the item
			// at index 9.
			if (6 < total)
			{
				var item = Memolist.Items.GetItemAt(total - 1);
				Memolist.ScrollIntoView(item);
			}

			// Centered tooltip listing the shortcuts handled in Memolist_KeyDown.
			ToolTip tip = new ToolTip();
			tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
			tip.Content = "Shift/Ctrlで複数選択\nF7:全選択/F8:解除\nDelete:削除";
			Memolist.ToolTip = tip;

			Memolist.Focus();
		}

		private void Move_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)SC_MOVE, IntPtr.Zero);
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)SC_SIZE, IntPtr.Zero);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		// メインウィンドウ・システムメニュー
		public System.Windows.Controls.Primitives.CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			// Popupウィンドウを親ウィンドウの左上位置に配置する。
			System.Windows.Controls.Primitives.CustomPopupPlacement placement2 = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(0, 0), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical);

			// One placement at offset (0,0) puts the popup's top-left corner at the target's
			// top-left, here the window's.
			return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { placement2 };
		}

		/// <summary>
		/// ALT + スペースキーが押下されたらシステムメニューを表示
		/// </summary>
		private void ShowContextMenu()
		{
			if (SystemMenu == null)
			{
				return;
			}
			// Placement is set again on every open, so the menu always appears at the window's
			// top-left.
			SystemMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
			SystemMenu.CustomPopupPlacementCallback = placePopup;
			SystemMenu.PlacementTarget = this;
			SystemMenu.IsOpen = true;
		}

		/// <summary>
		/// ALT + スペースキーが押下されたらシステムメニューを表示
		/// </summary>
		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// With Alt held, WPF reports the key in SystemKey, not Key; marking it handled keeps
			// the default system menu from also opening.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				ShowContextMenu();
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		// テーマ変更
		public void ChangeTheme(bool dark)
		{
			// リストボックスの背景色
			Border border = Memolist.Template.FindName("Border", Memolist) as Border;
			// The "Border" part only exists once the list's template is applied, which is why this
			// is first called from Loaded; light mode uses PaleGoldenrod.
			border.Background = dark ? (Brush)Application.Current.Resources["LvBackItem"] : Brushes.PaleGoldenrod;
		}

		/// <summary>
		/// WndProcフック関数
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// システムメニュー処理
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

			// テーマ変更（タイトルバー）
			if (_Theme.CheckTheme(this, msg, lParam, true))
			{
				// テーマ変更
				ChangeTheme(_Theme.DarkMode);

				// Only theme messages are marked handled; all others continue to default
				// processing.
				handled = true;
			}

			return IntPtr.Zero;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Replaces the shared list's contents with new MemoData built from each working entry;
			// setting DialogResult also closes the modal dialog.
			App.MemoList.Clear();
			foreach (var memo in MemoCollection)
			{
				App.MemoList.Add(new MemoData(memo));
			}
			App.MemoUpdate = true;
			this.DialogResult = true;
		}

		// 編集ボタン
		private void MemoRep_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (null == Memolist.SelectedItem)
				{
					return;
				}
				// Editing needs exactly one selected row.
				if (1 != Memolist.SelectedItems.Count)
				{
					return;
				}

				var data = Memolist.SelectedItem as MemoData;

				//編集ダイアログの作成
				MemoDlg dialog = new MemoDlg();
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dialog.Owner = Window.GetWindow(this);

				// 編集モード
				dialog.xTitle		= App.getDate(data.nDate);
				// The selected MemoData is handed to the dialog; the result is matched back by its
				// nDate.
				dialog.xData		= data;
				dialog.xTextColor	= FlipCtrl.FlipWeek.s_nTextColor;
				dialog.xBackColor	= FlipCtrl.FlipWeek.s_nBackColor;
				dialog.xWakuColor   = FlipCtrl.FlipWeek.s_nOutline;
				// 編集ダイアログ表示
				if (false == dialog.ShowDialog())
				{
					return;
				}

				int idx;
				// An empty memo text removes the entry; the index is saved first so
				// SelectScrollView can select the row that moves into its place.
				if (string.IsNullOrEmpty(dialog.xData.strMemo))	// 空データは削除
				{
					idx = Memolist.SelectedIndex;
					Delete(data.nDate);
					// 以前の選択インデックスへスクロール
					SelectScrollView(idx);
				}
				else // テキスト変更
				{
					// Replace puts a new object in the slot, so the row is selected again by its
					// new instance.
					idx = Replace(dialog.xData);
					if (0 <= idx)
					{
						var member = MemoCollection[idx];
						Memolist.SelectedItem = member;
						Memolist.ScrollIntoView(member);
					}
				}
			}
			catch
			{

			}
			finally
			{
				// Errors are swallowed, but focus always returns to the list so its keyboard
				// shortcuts keep working.
				Memolist.Focus();
			}
		}

		// メモダブルクリック
		private void Memolist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-click reuses the edit path; the null event args are never read there.
			this.MemoRep_Click(sender, null);
		}

		// メモ置換
		private int Replace(MemoData data)
		{
			// Returns -1 and leaves the collection unchanged when no memo has that date; setting
			// the slot raises a Replace change so the row redraws.
			int idx = Search(data.nDate);
			if (0 <= idx)
			{
				MemoCollection[idx] = new MemoData(data);
			}
			return idx;
		}

		// メモ削除
		private int Delete(uint nKey)
		{
			int idx = Search(nKey);
			if (0 <= idx)
			{
				MemoCollection.RemoveAt(idx);
			}
			return idx;
		}

		// メモ検索
		private int Search(uint nKey)
		{
			// Linear scan; the LINQ Count is evaluated on every pass.
			for (int i = 0; i < MemoCollection.Count<MemoData>(); i++)
			{
				if (nKey == MemoCollection[i].nDate)
				{
					return i;
				}
			}
			return -1;
		}

		// 削除ボタン
		private void MemoDel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (null == Memolist.SelectedItem)
				{
					return;
				}
				// Keys are collected first because SelectedItems changes as rows are removed from
				// the collection.
				var members = Memolist.SelectedItems;
				int idx = Memolist.SelectedIndex;

				// 削除日付のリスト
				List<uint> keys = new List<uint>();
				foreach (MemoData member in members)
				{
					keys.Add(member.nDate);
				}
				// メモ削除
				foreach (uint key in keys)
				{
					this.Delete(key);
				}
				// 以前の選択インデックスへスクロール
				SelectScrollView(idx);
			}
			catch
			{

			}
			finally
			{
				Memolist.Focus();
			}
		}

		// 変換ボタン
		private void IcsConvert_Click(object sender, RoutedEventArgs e)
		{
			// No selection means import from a file; with a selection the chosen rows are
			// exported, matching the button label set in Memolist_SelectionChanged.
			if (null == Memolist.SelectedItem)
			{
				IcsImport();
			}
			else
			{
				IcsExport();
			}
			Memolist.Focus();
		}

		// エクスポート
		private void IcsExport()
		{
			//編集ダイアログの作成
			var dialog = new IcsConvert.ConvertDlg();
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.Owner = Window.GetWindow(this);

			var members = Memolist.SelectedItems;
			// PreExport returning false leaves a warning in Message; on success a non-empty
			// Message is shown as information before the dialog opens.
			if (!dialog.PreExport(members))
			{
				MsgBox.Show(this, dialog.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			if (0 < dialog.Message.Length)
			{
				MsgBox.Show(this, dialog.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}

			// 編集ダイアログ表示
			if (false == dialog.ShowDialog())
			{
				return;
			}
		}

		// インポート
		private void IcsImport()
		{
			try
			{
				// 読み込むファイルの選択
				OpenFileDialog ofd = new OpenFileDialog{
					Filter = "Calendar File |*.ics",
					Title = "読み込むファイルを選択してください",
				};
				if (false == ofd.ShowDialog(this))
				{
					return;
				}

				//編集ダイアログの作成
				var dialog = new IcsConvert.ConvertDlg();
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dialog.Owner = Window.GetWindow(this);

				// PreImport reports failure through Message, as PreExport does.
				if (!dialog.PreImport(ofd.FileName))
				{
					MsgBox.Show(this, dialog.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (0 < dialog.Message.Length)
				{
					MsgBox.Show(this, dialog.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Information);
				}

				// 編集ダイアログ表示
				if (false == dialog.ShowDialog())
				{
					return;
				}

				// メモに追加
				foreach (var data in dialog.vDataList)
				{
					// A new date is added as its own entry; an existing date gets the imported
					// text appended after a separator, e.g. "A" plus "B" gives "A\n------\nB", and
					// the slot is then replaced.
					int idx = Search(data.nDate);
					if (idx < 0)
					{
						MemoData memo = new MemoData();
						memo.nDate		= data.nDate;
						memo.strMemo	= data.strMemo;
						MemoCollection.Add(memo);
					}
					else
					{
						var memo = MemoCollection[idx];
						memo.strMemo = memo.strMemo + "\n------\n" + data.strMemo;
						MemoCollection[idx] = new MemoData(memo);
					}
				}
				// Any error during import is swallowed, leaving entries added before it in place.
				Memolist.Items.Refresh();
			}
			catch (Exception)
			{
			}
		}

		// リストクリックでのソート
		private void SortClick(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader column = (sender as GridViewColumnHeader);
			// The header's Tag holds the property name used in the SortDescription.
			string sortBy = column.Tag as string;

			try
			{
				// The previous column's arrow and sort are removed before the new ones are
				// applied.
				if (null != _CurSortCol)
				{
					AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
					Memolist.Items.SortDescriptions.Clear();
				}

				ListSortDirection newDir = ListSortDirection.Ascending;
				// Clicking the sorted column again while ascending flips to descending; any other
				// click sorts ascending.
				if (_CurSortCol == column && _CurAdorner.Direction == newDir)
					newDir = ListSortDirection.Descending;

				_CurSortCol = column;
				_CurAdorner = new SortAdorner(_CurSortCol, newDir);
				AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
				Memolist.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));

				Memolist.Items.Refresh();
			}
			catch
			{

			}

			// 選択中の項目へスクロール
			if (null != Memolist.SelectedItem)
			{
				// Keeps the selected row visible after reordering.
				Memolist.ScrollIntoView(Memolist.SelectedItem);
			}
		}

		// 指定行を表示
		private void SelectScrollView(int select)
		{
			if (select < 0)
			{
				return;
			}

			if (0 == Memolist.Items.Count)
			{
				return;
			}

			// 最後を超えていた場合は、最後の行を選択
			int idx = (select < Memolist.Items.Count) ? select : (Memolist.Items.Count - 1);
			var item = Memolist.Items.GetItemAt(idx);
			Memolist.SelectedItem = item;
			Memolist.ScrollIntoView(item);
		}

		// リストが選択された時
		private void Memolist_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Delete works on any selection, edit only on exactly one; the convert button's label
			// shows whether it will import or export.
			btnDel.IsEnabled = (0 < Memolist.SelectedItems.Count);	// 削除
			btnRep.IsEnabled = (1 == Memolist.SelectedItems.Count);	// 編集
			// 変換表示切り替え
			btnCnv.Content = (0 < Memolist.SelectedItems.Count) ? "変換" : "参照";
		}

		// リスト内Key入力処理
		private void Memolist_KeyDown(object sender, KeyEventArgs e)
		{
			// Checks are independent, so each key runs only its own action.
			if (Key.Return == e.Key)
			{
				this.MemoRep_Click(sender, null);
			}
			if (Key.Delete == e.Key)
			{
				this.MemoDel_Click(sender, null);
			}
			if (Key.F7 == e.Key)
			{
				Memolist.SelectAll();
			}
			if (Key.F8 == e.Key)
			{
				Memolist.UnselectAll();
			}
		}

		// ヘッダー部のドラッグによるスクロールをキャンセル
		private void GridViewColumnHeader_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the press handled stops it from reaching the list beneath the header.
			e.Handled = true;
		}

		// リストビュー ローデッド
		private void Memolist_Loaded(object sender, RoutedEventArgs e)
		{
			// リストビューのヘッダー：カーソル操作で幅が変更できないように
			var gridView = Memolist.View as GridView;
			foreach (var column in gridView.Columns)
			{
				var header = column.Header as GridViewColumnHeader;
				// Disabling each header's gripper stops columns from being resized by dragging.
				var thumb = header.Template.FindName("PART_HeaderGripper", header) as System.Windows.Controls.Primitives.Thumb;
				thumb.IsEnabled = false;
			}
		}

		// リストビュー サイズ変更
		private void Memolist_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var sv = Memolist.Template.FindName("Scroll", Memolist) as ScrollViewer;
			var sb = sv.Template.FindName("PART_VerticalScrollBar", sv) as System.Windows.Controls.Primitives.ScrollBar;
			var grid = Memolist.View as GridView;
			// Second column fills the rest, e.g. width 500, first column 120, margin 4, scrollbar
			// 17 gives 359; anything below 200 is raised to 200.
			var width = Memolist.ActualWidth - grid.Columns[0].ActualWidth - LIST_VIEW_COLUMN_MARGIN - sb.ActualWidth;
			if (width < LIST_VIEW_COLUMN_MIN_WIDTH)
			{
				width = LIST_VIEW_COLUMN_MIN_WIDTH;
			}
			grid.Columns[1].Width = width;
		}
	}

	/// <summary>
	/// メモリストダイアログ表示フォーマット変換
	/// </summary>
	public class DateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value of the form yyyymmdd is split by division, e.g. 12345678 gives 1234, 56 and
			// 78, shown as "1234-56-78".
			int ymd = System.Convert.ToInt32(value);
			int year	= ymd / 10000;
			int month	= (ymd - year * 10000) / 100;
			int day		= (ymd - year * 10000 - month * 100);

			return string.Format(@"{0:0000}-{1:00}-{2:00}", year, month, day);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// メモリストダイアログ表示フォーマット変換
	/// </summary>
	public class MemoConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only string-to-string conversion is accepted.
			if (targetType != typeof(string) || !(value is string))
			{
				throw new InvalidOperationException("Only supports converting between strings.");
			}

			// Each CRLF, CR or LF becomes one space, so a multi-line memo shows on one row; \r\n
			// is tried first and so becomes a single space.
			return Regex.Replace((string)value, @"\r\n|\r|\n", " ", RegexOptions.ECMAScript);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
