/*
 * Lists iCalendar entries as checkable rows and lets the user choose which to import or export.
 * Before the window is shown, the caller fills IcsCollection with PreImport, which reads an .ics
 * file, or with PreExport, which parses memo data. That call also sets _Export, which decides the
 * list colour, the mode label and what OK does. On OK, Select gathers the checked rows into
 * vDataList sorted by start time. Import stops there and leaves vDataList for the caller; export
 * writes the rows to a chosen .ics file. The remaining members handle window chrome, the custom
 * system menu, theme changes, column sorting and column widths.
 */
namespace IcsConvert {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using ControlLibrary;
    using FlipCalendar;
    using Microsoft.Win32;
    
    
    /// <summary>
    /// ConvertDlg
    /// </summary>
    public partial class ConvertDlg : System.Windows.Window {
        
        #region 入出力
        /// <summary>
        /// The header that is currently sorted and its arrow adorner; SortClick needs both to
        /// remove the old arrow and to toggle the direction.
        /// </summary>
        private GridViewColumnHeader _CurSortCol = null;
        private SortAdorner _CurAdorner = null;
        /// <summary>
        /// Set only by PreImport (false) and PreExport (true).
        /// </summary>
        private bool _Export = false;
        /// <summary>
        /// Filled before the window loads and bound to Icslist in ConvertDlg_Loaded.
        /// </summary>
        public ObservableCollection<MyData> IcsCollection { get; private set; } = new ObservableCollection<MyData>();

        /// <summary>
        /// One list row: the parsed entry, its start date as a number, its message text, and a
        /// check state.
        /// </summary>
        public class MyData : ViewModelBase
        {
            #region 特殊プロパティ
            /// <summary>
            /// The row's check state, which Select reads to decide what is imported or written.
            /// </summary>
            private bool _IsSelected;                   // 選択状態

            // 選択状態：UI表示用プロパティ
            public bool IsSelected
            {
                get { return _IsSelected; }
                set { SetProperty(ref _IsSelected, value); }
            }
            #endregion

            #region 通常メンバ
            /// <summary>
            /// Kept so Select can sort by full start time and Export can write the entry.
            /// </summary>
            public iCalendar.Data rowData;
            public uint nDate { get; set; }
            public string strMemo { get; set; } = string.Empty;
            public static int gridType { get { return 3; } }
            #endregion

            #region メソッド
            public MyData(iCalendar.Data d)
            {
                // Only the year, month and day of STime go into nDate; the time of day is dropped.
                nDate = App.setDate(d.STime.Year, d.STime.Month, d.STime.Day);
                strMemo = d.Message();
                rowData = d;
            }
            #endregion
        }
        #endregion

        #region Window関連処理
        /// <summary>
        /// Non-zero only after the window's handle exists, which is why the style change waits for
        /// SourceInitialized.
        /// </summary>
        private nint Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }
        private System.Windows.Controls.ContextMenu SystemMenu
        {
            get { return Resources["systemMenu"] as System.Windows.Controls.ContextMenu; }
        }
        private ColorTheme _Theme = new ColorTheme();
        private const double LIST_VIEW_COLUMN_MARGIN = 4;
        private const double LIST_VIEW_COLUMN_MIN_WIDTH = 200;

        public string Message { get; private set; } = string.Empty;
        public List<MyData> vDataList { get; private set; } = new List<MyData>();
        public ConvertDlg()
        {
            InitializeComponent();
            Loaded += ConvertDlg_Loaded;
            // The handle first exists here, so the minimize and maximize boxes are cleared from
            // the window style before it is shown.
            SourceInitialized += (s, e) =>
            {
                uint dwStyle = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
                dwStyle &= ~0x00020000u;                                          // WS_MINIMIZEBOX
                dwStyle &= ~0x00010000u;                                          // WS_MAXIMIZEBOX
                Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, dwStyle);
            };
        }
        private void ConvertDlg_Loaded(object sender, RoutedEventArgs e)
        {
            _Theme.Setup(this, false, true, true);
            ChangeTheme(_Theme.DarkMode);
            HwndSource.FromHwnd(Handle).AddHook(WndProc);
            Icslist.ItemsSource = IcsCollection;
            // With more than 6 rows the list scrolls to the last one.
            int n = Icslist.Items.Count;
            if (6 < n) { object item = Icslist.Items.GetItemAt(n - 1); Icslist.ScrollIntoView(item); }
            Icslist.Background = new SolidColorBrush(_Export ? Colors.MintCream : Colors.PapayaWhip);
            lblMsg.Content = _Export ? "書き込みモード" : "読み込みモード";
            // Every row starts checked, so pressing OK without changes takes all rows.
            foreach (var item in IcsCollection) { item.IsSelected = true; }

            System.Windows.Controls.ToolTip toolTip = new System.Windows.Controls.ToolTip();
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            toolTip.Content = "Shift/Ctrlで複数選択\nF7:全選択/F8:解除";
            Icslist.ToolTip = toolTip;

            Icslist.Focus();
        }

        #region パラパラ暦ダイアログのタイトルバーマウス操作
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sends SC_MOVE so the window enters its system move mode, as the standard menu item
            // would.
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_MOVE), IntPtr.Zero);
        }
        private void Size_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_SIZE), IntPtr.Zero);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Puts the popup at offset (0,0) of its target, which is the window's top-left corner.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement place = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { place };
            return ttplaces;
        }
        private void ShowContextMenu()
        {
            if (null == SystemMenu) { return; }
            SystemMenu.Placement = PlacementMode.Custom;
            SystemMenu.CustomPopupPlacementCallback = placePopup;
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While Alt is held, Space is reported in SystemKey rather than Key.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
        #endregion
        public void ChangeTheme(bool dark)
        {
            // Only the template part named "Border" is recoloured; without that part nothing
            // changes.
            if (Icslist.Template.FindName("Border", Icslist) is Border vBor)
            {
                vBor.Background = dark ? (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["LvBackItem"] : System.Windows.Media.Brushes.PaleGoldenrod;
            }
        }
        /// <summary>
        /// Passes ShowContextMenu to Win32API.SystemMenu and recolours the list on theme messages.
        /// It always returns zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            if (_Theme.CheckTheme(this, msg, lParam, true))
            {
                ChangeTheme(_Theme.DarkMode);
                handled = true;
            }
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// On a read failure it returns false with the reader's message. On success any warning is
        /// kept in Message. Rows are appended to IcsCollection without clearing it first.
        /// </summary>
        public bool PreImport(string file)
        {
            _Export = false;
            Message = string.Empty;
            Title = file;

            iCalendar ic = new iCalendar();
            List<iCalendar.Data> list;
            if (ic.Read(file, out list) is false)
            {
                Message = ic.Message;
                return false;
            }
            if (0 < ic.Message.Length) { Message = ic.Message; }
            if (list != null)
            {
                foreach (var data in list)
                {
                    IcsCollection.Add(new MyData(data));
                }
            }
            return true;
        }
        /// <summary>
        /// Each MemoData is parsed on its own, and entries from successful parses are added. The
        /// result is true only if at least one row exists.
        /// </summary>
        public bool PreExport(System.Collections.IList vList)
        {
            _Export = true;
            Message = string.Empty;
            Title = "iCalendar変換";

            iCalendar ic = new iCalendar();
            foreach (MemoData memo in vList)
            {
                List<iCalendar.Data> list = new List<iCalendar.Data>();
                if (ic.Parser(memo, list, true))
                {
                    foreach (var data in list)
                    {
                        IcsCollection.Add(new MyData(data));
                    }
                }
                // A message is appended only if Message does not already contain it, so the same
                // warning from several memos appears once.
                if (0 < ic.Message.Length && Message.IndexOf(ic.Message) < 0) { Message += (ic.Message + "\n"); }
            }
            if (0 == IcsCollection.Count) { Message += "変換できるデータがありません"; }
            return 0 < IcsCollection.Count;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; on failure focus returns to the list so the
            // choice can be changed.
            if (_Export ? Export() : Import())
            {
                DialogResult = true;
                return;
            }
            Icslist.Focus();
        }
        /// <summary>
        /// Rebuilds vDataList from the checked rows. With none checked it warns and returns false.
        /// </summary>
        private bool Select()
        {
            vDataList.Clear();
            foreach (MyData a in IcsCollection)
            { if (a.IsSelected) { vDataList.Add(a); } }
            if (0 == vDataList.Count)
            {
                MsgBox.Show(this, "データが選択されていません", FlipCalendar.App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // The sort is by full start time, not by the displayed date column.
            vDataList.Sort((a, b) => { return a.rowData.STime.CompareTo(b.rowData.STime); });
            return true;
        }
        private bool Export()
        {
            if (false == Select())
            { return false; }
            try
            {
                SaveFileDialog dlg = new SaveFileDialog() { Filter = "Calendar File |*.ics", Title = "書き込むファイルを指定してください" };
                // The method returns false unless the save dialog returns true.
                if (false == dlg.ShowDialog(this))
                { return false; }

                iCalendar ic = new iCalendar();
                // Writes vDataList, the rows chosen in Select, sorted by start time.
                if (ic.Write(dlg.FileName, new ObservableCollection<MyData>(vDataList)) is false)
                {
                    MsgBox.Show(this, ic.Message, FlipCalendar.App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                return true;
            }
            catch(Exception)
            {
                // Any exception from the dialog or the write ends here, and the method returns
                // false without a message.
                ;
            }
            return false;
        }
        /// <summary>
        /// Import only selects; the caller takes the result from vDataList.
        /// </summary>
        private bool Import()
        {
            return Select();
        }

        /// <summary>
        /// The header's Tag holds the property path that is sorted. Exceptions while sorting are
        /// ignored, and the selected row is scrolled back into view afterwards.
        /// </summary>
        private void SortClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = sender as GridViewColumnHeader;
            string sortBy = column.Tag as string;
            try
            {
                if (null != _CurSortCol)
                {
                    AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                    Icslist.Items.SortDescriptions.Clear();
                }

                ListSortDirection newDir = ListSortDirection.Ascending;
                // A second click on an ascending column sorts it descending. A third click finds
                // Descending, so it goes back to ascending; any other column starts ascending.
                if ((null != _CurSortCol) && (_CurSortCol == column) && (_CurAdorner.Direction == newDir))
                {
                    newDir = ListSortDirection.Descending;
                }

                _CurSortCol = column;
                _CurAdorner = new SortAdorner(_CurSortCol, newDir);
                AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
                Icslist.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
                Icslist.Items.Refresh();
            }
            catch
            {
                ;
            }
            if (null != Icslist.SelectedItem) { Icslist.ScrollIntoView(Icslist.SelectedItem); }
        }

        #region リスト操作
        /// <summary>
        /// F7 and F8 change the list selection, not the rows' check state.
        /// </summary>
        private void Icslist_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.F7 == e.Key)
            {
                Icslist.SelectAll();
            }
            if (Key.F8 == e.Key)
            {
                Icslist.UnselectAll();
            }
        }
        /// <summary>
        /// Marking the mouse press as handled stops it from routing further.
        /// </summary>
        private void GridViewColumnHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Disabling each header's gripper thumb stops columns from being resized by dragging.
        /// </summary>
        private void Icslist_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var column in (Icslist.View as GridView).Columns)
            {
                var header = column.Header as GridViewColumnHeader;
                if (header == null) continue;
                if (header.Template.FindName("PART_HeaderGripper", header) is Thumb vGrip) { vGrip.IsEnabled = false; }
            }
        }

        /// <summary>
        /// The third column takes the width left after the first two columns, the margin and the
        /// scrollbar. For example, 800 - 100 - 150 - 4 - 17 gives 529, and anything below 200 is
        /// raised to 200. The layout needs at least three columns.
        /// </summary>
        private void Icslist_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Icslist.Template.FindName("Scroll", Icslist) is not ScrollViewer sv) { return; }
            if (sv.Template.FindName("PART_VerticalScrollBar", sv) is not ScrollBar svb) { return; }

            if (Icslist.View is not GridView gview || gview.Columns is null) { return; }

            double wid = Icslist.ActualWidth - gview.Columns[0].ActualWidth - gview.Columns[1].ActualWidth - LIST_VIEW_COLUMN_MARGIN - svb.ActualWidth;
            if (wid < LIST_VIEW_COLUMN_MIN_WIDTH) { wid = LIST_VIEW_COLUMN_MIN_WIDTH; }
            gview.Columns[2].Width = wid;
        }

        /// <summary>
        /// If the clicked checkbox's row is part of the current selection, every selected row takes
        /// the new check state. If it is not, this handler changes nothing; a null IsChecked is
        /// also ignored.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (null == Icslist.SelectedItem) { return; }
            CheckBox checkBox = sender as CheckBox;
            if (null == checkBox) { return; }

            bool inSelection = false;
            IList selected = Icslist.SelectedItems;
            foreach (MyData row in selected) { if (row == checkBox.DataContext) { inSelection = true; break; } }
            if (true == inSelection)
            {
                var isChecked = checkBox.IsChecked;
                if (null != isChecked)
                {
                    foreach (MyData row in selected) { row.IsSelected = (bool)isChecked; }
                }
            }
        }
        #endregion
    }
}
