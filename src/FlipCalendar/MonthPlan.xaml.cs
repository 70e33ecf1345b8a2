using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FlipCalendar {
    /// <summary>
    /// 月予定: WeekPlan の月版。bMonth 0 は毎月、bDay は 0 が 1日
    /// </summary>
    public partial class MonthPlan :  UserControl {
        public ObservableCollection<MonthData>      MonthCollection { get; private set; } = new ObservableCollection<MonthData>();
        public ObservableCollection<string>         MonthList       { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<string>         DayList         { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<ControlLibrary.ColorData>  ColorList { get; private set; } = new ObservableCollection<ControlLibrary.ColorData>();
        GridViewColumnHeader    _CurSortCol     = null;
        ControlLibrary.SortAdorner   _CurAdorner     = null;

        public MonthPlan()
        {
            if(DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }

            InitializeComponent();
            foreach(var data in App.MonthList) {
                MonthCollection.Add(new MonthData(data));
            }

            MonthList.Add("毎月");
            for(int m=1; m<=12; m++) {
                MonthList.Add($"{m}月");
            }

            for(int d=1; d<=31; d++) {
                DayList.Add($"{d}日");
            }

            foreach(var clr in App.vColors2) {
                ColorList.Add(clr);
            }
        }

        /// <summary>
        /// Returns true and saves a sorted copy only when the rows differ from App.MonthList in
        /// count, order or any field. If nothing changed, it returns false.
        /// </summary>
        public bool Update()
        {
            if(App.MonthList.Count == MonthCollection.Count &&
               App.MonthList.Zip(MonthCollection).All(p => Equals(p.First, p.Second))) {
                return false;
            }
            App.MonthList.Clear();
            foreach(var month in MonthCollection) {
                App.MonthList.Add(new MonthData(month));
            }
            App.MonthList.Sort( delegate(MonthData a, MonthData b){ return (a.bMonth * 100 + a.bDay) - (b.bMonth * 100 + b.bDay); } );
            App.MemoUpdate  = true;
            return true;
        }

        bool Equals(MonthData n, MonthData s)
        {
            return n.bMonth == s.bMonth && n.bDay == s.bDay && n.strText == s.strText && n.clrLine == s.clrLine;
        }

        void AddRowClick(object sender, RoutedEventArgs e)
        {
            MonthCollection.Add(new MonthData());
            MonthListView.ScrollIntoView(MonthCollection[(MonthCollection.Count - 1)]);
        }

        void DelRowClick(object sender, RoutedEventArgs e)
        {
            if (MonthListView.SelectedItem == null)  return;
            var delarr  = MonthListView.SelectedItems.Cast<MonthData>().ToArray();
            int no      = -1;
            foreach(var del in delarr) {
                no          = MonthCollection.IndexOf(del);
                MonthCollection.Remove(del);
            }
            if(0 <= no && 0 < MonthCollection.Count) {
                MonthListView.SelectedIndex = no < MonthCollection.Count ? no : MonthCollection.Count - 1;
            }
        }

        void SortClick(object sender, RoutedEventArgs e)
        {
            if (2 > MonthListView.Items.Count) return;
            var     column  = sender as GridViewColumnHeader;
            var     sortBy  = column.Tag as string;
            if (_CurSortCol != null) {
                AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                MonthListView.Items.SortDescriptions.Clear();
            }
            var newDir = ListSortDirection.Ascending;
            if(_CurSortCol == column && _CurAdorner.Direction == newDir) {
                newDir      = ListSortDirection.Descending;
            }
            _CurSortCol     = column;
            _CurAdorner     = new ControlLibrary.SortAdorner(_CurSortCol, newDir);
            AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
            MonthListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
            MonthListView.Items.Refresh();
            if(MonthListView.SelectedItem != null) {
                MonthListView.ScrollIntoView(MonthListView.SelectedItem);
            }
        }

        void MonthSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MonthAdd.IsEnabled   = MonthListView.SelectedItems.Count < 2;
            MonthDel.IsEnabled   = MonthListView.SelectedItem != null;
        }
    }
}
