/*
 * Editor control for weekly recurring entries listed in a ListView. It fills WeekCollection from
 * App.WeekList wrapped in new WeekData objects, along with the choice lists for recurrence,
 * weekday and colour. Rows are added, deleted and column-sorted in the control. Update writes the
 * rows back to App.WeekList only when they differ, sorted by bKubun, and flags App.MemoUpdate.
 * ColorToIndexConverter maps line colours to positions in App.vColors2 for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace FlipCalendar {
    public partial class WeekPlan :  UserControl {
        public ObservableCollection<WeekData>       WeekCollection  { get; private set; } = new ObservableCollection<WeekData>();
        public ObservableCollection<string>         KubunList       { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<string>         YoubiList       { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<ControlLibrary.ColorData>  ColorList { get; private set; } = new ObservableCollection<ControlLibrary.ColorData>();
        /// <summary>
        /// Recurrence choices, every week and first to fifth, copied into KubunList for binding.
        /// </summary>
        static public string[]                      Kubuns          { get; private set; } = new string[] { "毎週",   "第１","第２","第３","第４","第５", };
        /// <summary>
        /// Header currently sorted on and its arrow adorner; SortClick removes the adorner from
        /// this header before sorting another.
        /// </summary>
        GridViewColumnHeader    _CurSortCol     = null;
        ControlLibrary.SortAdorner   _CurAdorner     = null;

        public WeekPlan()
        {
            // In the designer the control stays empty and App data is not read.
            if(DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }

            InitializeComponent();
            foreach(var data in App.WeekList) {
                WeekCollection.Add(new WeekData(data));
            }

            foreach(var str in Kubuns) { 
                KubunList.Add(str);
            }

            foreach(var str in App.Weeks) {
                YoubiList.Add(str);
            }

            foreach(var clr in App.vColors2) {
                ColorList.Add(clr);
            }
        }

        /// <summary>
        /// Returns true and rewrites App.WeekList when the edited rows differ; with equal counts,
        /// cnt counts down once per matching leading row, e.g. three rows with the second differing
        /// stops at i = 1 with cnt 2, meaning changed.
        /// </summary>
        public bool Update()
        {
            bool ret    = true;
            if(App.WeekList.Count == WeekCollection.Count) {
                int cnt = WeekCollection.Count;
                for(int i=0; i < App.WeekList.Count; i++) {
                    if(!Equals(App.WeekList[i], WeekCollection[i])) {
                        break;
                    }
                    cnt--;
                }
                // All rows matching leaves cnt at 0, so nothing is written; differing counts skip
                // the comparison and always write.
                ret = 0 < cnt;
            }
            if(ret) { 
                App.WeekList.Clear();
                foreach(var week in WeekCollection) {
                        App.WeekList.Add(new WeekData(week));
                }
                // Orders rows by ascending bKubun through the difference of the two values.
                App.WeekList.Sort( delegate(WeekData a, WeekData b){ return a.bKubun - b.bKubun; } );
                App.MemoUpdate  = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Row equality by the four edited fields, used both for change detection and to find rows
        /// to delete.
        /// </summary>
        bool Equals(WeekData n, WeekData s)
        {
            return n.bKubun == s.bKubun && n.bWeek == s.bWeek && n.strText == s.strText && n.clrLine == s.clrLine;
        }

        void AddRowClick(object sender, RoutedEventArgs e)
        {
            WeekCollection.Add(new WeekData());
            WeekListView.ScrollIntoView(WeekCollection[(WeekCollection.Count - 1)]);
        }

        void DelRowClick(object sender, RoutedEventArgs e)
        {
            if (WeekListView.SelectedItem == null)  return;
            try{
                var lst     = WeekListView.SelectedItems;
                // The selection is copied to an array first because removing rows changes
                // SelectedItems while it is being iterated.
                var delarr  = new WeekData[lst.Count];
                lst.CopyTo(delarr, 0);
                int no      = -1;
                foreach(var del in delarr) {
                    var     item   = WeekCollection.Where(x => Equals(x, del)).FirstOrDefault(); 
                    no          = WeekCollection.IndexOf(item);
                    WeekCollection.Remove(item);
                }
                // Selects the row now at the last removed position, or the one before when the
                // last row was removed, e.g. removing row 4 of 5 selects row 3.
                if(0 <= no) {
                    if(no < WeekCollection.Count) {
                        WeekListView.SelectedIndex  = no;
                    }else if(0 < no) {
                        WeekListView.SelectedIndex  = (no - 1);
                    }
                }
            }catch{}
        }

        void SortClick(object sender, RoutedEventArgs e)
        {
            // Sorting needs at least two rows; the header's Tag gives the property name to sort
            // by.
            if (2 > WeekListView.Items.Count) return;
            var     column  = sender as GridViewColumnHeader;
            var     sortBy  = column.Tag as string;
            try{
                if (_CurSortCol != null) {
                    AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                    WeekListView.Items.SortDescriptions.Clear();
                }
                var newDir = ListSortDirection.Ascending;
                // Clicking the same column while ascending switches to descending; any other click
                // sorts ascending.
                if(_CurSortCol == column && _CurAdorner.Direction == newDir) {
                    newDir      = ListSortDirection.Descending;
                }
                _CurSortCol     = column;
                _CurAdorner     = new ControlLibrary.SortAdorner(_CurSortCol, newDir);
                AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
                WeekListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
                WeekListView.Items.Refresh();
            }catch{}
            if(WeekListView.SelectedItem != null) {
                WeekListView.ScrollIntoView(WeekListView.SelectedItem);
            }
        }

        void WeekSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Adding is allowed with no or one selected row; deleting needs a selection.
            WeekAdd.IsEnabled   = WeekListView.SelectedItems.Count < 2;
            WeekDel.IsEnabled   = WeekListView.SelectedItem != null;
        }
    }

    public class ColorToIndexConverter : IValueConverter
    {
        /// <summary>
        /// Unknown colours map to index 0 so the bound selector always shows a valid entry.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var     clr = (Color)value;
            var no      = App.vColors2.FindIndex(s => s.Code == clr);
            return 0 <= no ? no : 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var     no  = (int)value;
            // An index outside App.vColors2 converts back to red.
            return 0<=no && no < App.vColors2.Count ? App.vColors2[no].Code : Colors.Red;
        }
    }
}
