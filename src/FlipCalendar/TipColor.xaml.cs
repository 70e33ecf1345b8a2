/*
 * Settings panel for the colours of memo tooltips. A check box turns custom text, background and
 * header colours on or off, three colour combo boxes pick them, and a sample tooltip previews the
 * result. The choices live in xData, a TipData; the combos are filled from it when they load.
 * Update copies the combo selections into xData, or resets xData, depending on the check box.
 * Changing the check box or picking a colour rebuilds the sample, which opens for two seconds
 * after a colour change or a touch near the check box.
 */
using FlipCtrl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FlipCalendar
{
  //=====================================================================
  public partial class TipColor : UserControl
  {
    public TipData xData { get; private set; } = new TipData();
    //---------------------------------------------------------------------
    ///<summary>
    /// コンストラクター
    ///</summary>
    public TipColor()
    {
      InitializeComponent();

      Loaded += TipColor_Loaded;
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// Load
    /// </summary>
    private void TipColor_Loaded(object sender, RoutedEventArgs e)
    {
      // The box starts checked only when xData holds colours other than the reset ones;
      // setComboBox and setToolTip both read this state, so it must be set first.
      groupTips.IsChecked = !xData.IsResetTipColor();
      setComboBox();
      setToolTip();
    }
    //---------------------------------------------------------------------
    private void ColorTip_LoadedText(object sender, RoutedEventArgs e)
    {
      App.ColorComboBox((ComboBox)sender, xData.cTextTip);
    }
    //---------------------------------------------------------------------
    private void ColorTip_LoadedBack(object sender, RoutedEventArgs e)
    {
      App.ColorComboBox((ComboBox)sender, xData.cBackTip);
    }
    //---------------------------------------------------------------------
    private void ColorTip_LoadedHead(object sender, RoutedEventArgs e)
    {
      App.ColorComboBox((ComboBox)sender, xData.cHeadTip);
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// Update
    /// </summary>
    public void Update()
    {
      // Commits the panel into xData: unchecked means the reset colours, checked means whatever
      // the combos currently show.
      if ((bool)groupTips.IsChecked)
      {
        getTipsColor();
      }
      else
      {
        xData.ResetTipColor();
      }
    }
    //---------------------------------------------------------------------
    private void setComboBox()
    {
      bool chk = (bool)groupTips.IsChecked;
      comboTextTip.IsEnabled = comboBackTip.IsEnabled = comboHeadTip.IsEnabled = chk;
    }
    //---------------------------------------------------------------------
    private void setToolTip()
    {
      ToolTip toolTip = new ToolTip();
      {
        toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
        toolTip.PlacementTarget = this;

        DateTime date = DateTime.Today;
        DayInfo info = new DayInfo
        {
          day = date.Day.ToString(),
        };
        // Fills info.sekki through the out parameter; it is appended to the title only when
        // non-empty.
        info.rokuyou = App.Roku24.get(date.Year, date.Month, date.Day, out info.sekki);
        info.name = string.Format("{0:ddd曜日} ({1})", date, info.rokuyou);
        if (0 < info.sekki.Length)
        {
          info.name += " " + info.sekki;
        }

        MemoData memo = new MemoData();
        memo.strMemo = "サンプル\n😀😀😀😀😀";
        // When unchecked, the sample keeps MemoData's own colours, so the preview shows the
        // default look.
        if ((bool)groupTips.IsChecked)
        {
          memo.cHeadTip = xData.cHeadTip;
          memo.cTextTip = xData.cTextTip;
          memo.cBackTip = xData.cBackTip;
        }
        FlipWeek.memoTip(toolTip, info.name, memo);

        groupBox1.ToolTip = toolTip;
      }
    }
    //---------------------------------------------------------------------
    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      setComboBox();

      if ((bool)groupTips.IsChecked)
      {
        getTipsColor();
      }
      else
      {
        // After a reset the combos are pointed at the reset colours, so they no longer show the
        // old custom picks.
        xData.ResetTipColor();
        App.ColorComboBox(comboTextTip, xData.cTextTip);
        App.ColorComboBox(comboBackTip, xData.cBackTip);
        App.ColorComboBox(comboHeadTip, xData.cHeadTip);
      }
      setToolTip();
    }
    //---------------------------------------------------------------------
    private bool getTipsColor()
    {
      Color c1 = xData.cTextTip;
      Color c2 = xData.cBackTip;
      Color c3 = xData.cHeadTip;
      // A combo with no selection leaves its colour untouched. The return value is true only if at
      // least one of the three colours changed, which lets callers skip rebuilding the tooltip.
      ControlLibrary.ColorData obj = (ControlLibrary.ColorData)comboTextTip.SelectedItem;
      if (null != obj)
      {
        xData.cTextTip = obj.Code;
      }
      obj = (ControlLibrary.ColorData)comboBackTip.SelectedItem;
      if (null != obj)
      {
        xData.cBackTip = obj.Code;
      }
      obj = (ControlLibrary.ColorData)comboHeadTip.SelectedItem;
      if (null != obj)
      {
        xData.cHeadTip = obj.Code;
      }
      return c1 != xData.cTextTip || c2 != xData.cBackTip || c3 != xData.cHeadTip;
    }
    //---------------------------------------------------------------------
    private void comboTip_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox combo = (sender as ComboBox);
      // Selection changes made while the drop-down is closed, such as those set in code by
      // App.ColorComboBox, are ignored; only a pick from the open list updates xData and shows the
      // preview.
      if (!combo.IsDropDownOpen)
      {
        return;
      }
      if (getTipsColor())
      {
        setToolTip();
        showToolTip();
      }
    }
    //---------------------------------------------------------------------
    private void control_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
    {
      Rect area = new Rect(groupBox1.Margin.Left, groupBox1.Margin.Top, groupBox1.Width, groupBox1.Height);
      // The hit area starts at the check box's margin inside the group box and is 50 wide and as
      // tall as the group box; a touch outside it does nothing.
      Rect tip = new Rect(area.Left + groupTips.Margin.Left, area.Top + groupTips.Margin.Top, 50, groupBox1.Height);
      Point pt = e.GetTouchPoint(this).Position;

      if (tip.Contains(pt))
      {
        showToolTip();
      }
    }
    //---------------------------------------------------------------------
    private void showToolTip()
    {
      ToolTip toolTip = groupBox1.ToolTip as ToolTip;
      if (null != toolTip)
      {
        toolTip.IsOpen = true;

        // The close is queued on the dispatcher behind a 2000 ms delay, so the UI thread is not
        // blocked while the tip is open.
        Dispatcher.InvokeAsync(async () =>
        {
          await System.Threading.Tasks.Task.Delay(2000);
          toolTip.IsOpen = false;
        });
      }
    }
  }
}
