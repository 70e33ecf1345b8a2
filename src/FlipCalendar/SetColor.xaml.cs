/*
 * Colour settings panel for one memo entry (xData): one check group sets the day-cell text, back
 * and frame colours, the other the memo tip's text, back and head colours. On load each checkbox
 * reflects whether xData has its own colours, and the combos are filled from xData or the
 * defaults. Each combo change copies the picked colours straight into xData and rebuilds a preview
 * tooltip for that group. Update writes the final state back into xData. xData must be assigned
 * before the control loads, or the load handlers do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ControlLibrary;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;
using FlipCtrl;

namespace FlipCalendar {
    /// <summary>
    /// SetColor.xaml の相互作用ロジック
    /// </summary>
    public partial class SetColor : UserControl {
        /// <summary>
        /// The memo whose colours are edited; it is changed in place, both live while combos change
        /// and in Update.
        /// </summary>
        public MemoData xData;

        public SetColor() {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SetColor_Loaded);
        }
        /// <summary>
        /// A group starts checked only when xData holds colours that differ from the reset state;
        /// its combos are then enabled to match, and both previews are built.
        /// </summary>
        private void SetColor_Loaded(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            groupBord.IsChecked = !xData.IsResetPalColor();
            groupTips.IsChecked = !xData.IsResetTipColor();
            setComboBox(groupBord);
            setComboBox(groupTips);
            setToolTip(groupBox1);
            setToolTip(groupBox2);
        }
        //色設定
        public Color
        xTextColor = Colors.Black,    //文字色
        xBackColor = Colors.White,    //背景色
        xWakuColor = Colors.Black;    //背景枠色

        private void ColorBox_LoadedText(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            // The default Color value counts as "not set", so the combo falls back to xTextColor
            // in that case; the same rule holds for back and frame.
            App.ColorComboBox(comboText, new Color() != xData.cText ? xData.cText : xTextColor);
        }
        private void ColorBox_LoadedBack(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            App.ColorComboBox(comboBack, new Color() != xData.cBack ? xData.cBack : xBackColor, true);
        }
        private void ColorBox_LoadedWaku(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            App.ColorComboBox(comboWaku, new Color() != xData.cWaku ? xData.cWaku : xWakuColor);
        }
        private void ColorTip_LoadedText(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            App.ColorComboBox(comboTextTip, xData.cTextTip);
        }
        private void ColorTip_LoadedBack(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            App.ColorComboBox(comboBackTip, xData.cBackTip);
        }
        private void ColorTip_LoadedHead(object sender, RoutedEventArgs e) {
            if (xData == null)
                return;
            App.ColorComboBox(comboHeadTip, xData.cHeadTip);
        }
        /// <summary>
        /// Applies the panel to xData: a checked frame group copies the combo choices, an unchecked
        /// one clears all three colours to the default Color, which the load handlers read as "not
        /// set".
        /// </summary>
        public void
        Update() {
            if (groupBord.IsChecked.GetValueOrDefault())
                getBordColor();
            else {
                xData.cWaku = xData.cBack = xData.cText = new Color();
            }
            if (groupTips.IsChecked.GetValueOrDefault())
                getTipsColor();
            else
                xData.ResetTipColor();
        }
        //---group
        private void setComboBox(CheckBox check) {
            if (check != null && "groupBord" == check.Name) {
                comboText.IsEnabled = comboBack.IsEnabled =
                comboWaku.IsEnabled = check.IsChecked.Value;
            }
            if (check != null && "groupTips" == check.Name) {
                comboTextTip.IsEnabled = comboBackTip.IsEnabled =
                comboHeadTip.IsEnabled = check.IsChecked.Value;
            }
        }
        /// <summary>
        /// Rebuilds the preview tooltip for one group box, replacing any tooltip it had; it is
        /// centred over this control.
        /// </summary>
        private void setToolTip(GroupBox group) {
            ToolTip toolTip = new ToolTip();
            toolTip.Placement = PlacementMode.Center;
            toolTip.PlacementTarget = this;

            // The caption is the day name followed by 曜日 and the rokuyou in parentheses, for
            // example 月曜日 (大安), with the solar term appended when the date has one.
            DateTime date = App.getDateTime(xData.nDate);
            var info = new DayInfo() { day = date.Day.ToString() };
            info.rokuyou = App.Roku24.get(date.Year, date.Month, date.Day, out info.sekki);
            info.name = date.ToString("ddd曜日 (" + info.rokuyou + ")");
            if (0 < info.sekki.Length)//二十四節気
                info.name += " " + info.sekki;

            // The day-cell preview is a single Flipper showing ★ in the colours currently chosen,
            // or in the defaults when the group is off.
            if (group != null && "groupBox1" == group.Name) {
                var sp = new StackPanel() {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                };
                var flipper = new Flipper() { Text1 = "★", Text2 = "★", FlipSize = 0.6 };
                sp.Children.Add(flipper);

                if (groupBord.IsChecked.GetValueOrDefault()) {
                    info.text = xData.cText;
                    info.back = xData.cBack;
                    info.waku = xData.cWaku;
                }
                else {
                    info.text = xTextColor;
                    info.back = xBackColor;
                    info.waku = xWakuColor;
                }
                // Picks the rokuyou index Flipper uses; any name not listed here keeps s_nRokuy1.
                if (Properties.Settings.Default.Rokuyou) {//六曜
                    info.roku = FlipWeek.s_nRokuy1;
                    if ("赤口" == info.rokuyou) info.roku = FlipWeek.s_nRokuy2;
                    if ("先勝" == info.rokuyou) info.roku = FlipWeek.s_nRokuy3;
                    if ("友引" == info.rokuyou) info.roku = FlipWeek.s_nRokuy4;
                    if ("先負" == info.rokuyou) info.roku = FlipWeek.s_nRokuy5;
                    if ("仏滅" == info.rokuyou) info.roku = FlipWeek.s_nRokuy6;

                    flipper.ChangeDisplay(false, flipper.FlipSize);//表示長さ変更
                }
                flipper.SetFont(Properties.Settings.Default.FontName);
                flipper.BoundType(Properties.Settings.Default.Boundary);
                flipper.Flip(info, 0);
                toolTip.Background = Brushes.Transparent;
                toolTip.Content = sp;
            }
            if (group != null && "groupBox2" == group.Name) {
                // The tip preview uses the memo's text, or "サンプル" when it is empty, and copies the
                // tip colours only when the group is on, so otherwise the new MemoData's own
                // colours show.
                MemoData memo = new MemoData();
                memo.strMemo = 0 < xData.strMemo.Length ? xData.strMemo : "サンプル";
                if (groupTips.IsChecked.GetValueOrDefault()) {
                    memo.cHeadTip = xData.cHeadTip;
                    memo.cTextTip = xData.cTextTip;
                    memo.cBackTip = xData.cBackTip;
                }
                FlipWeek.memoTip(toolTip, info.name, memo);
            }
            group.ToolTip = toolTip;
        }
        /// <summary>
        /// Turning a group on copies the current combo picks into xData; turning it off resets
        /// xData's colours and sets the combos back to the reset values. The preview is then
        /// rebuilt either way.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            CheckBox check = sender as CheckBox;
            setComboBox(check);
            bool chk = check.IsChecked.GetValueOrDefault();
            if (check != null && "groupBord" == check.Name) {
                if (chk) getBordColor();//チェックON
                else {//OFF
                    xData.ResetPalColor();
                    App.ColorComboBox(comboText, xTextColor);
                    App.ColorComboBox(comboBack, xBackColor);
                    App.ColorComboBox(comboWaku, xWakuColor);
                }
                setToolTip(groupBox1);
            }
            if (check != null && "groupTips" == check.Name) {
                if (chk) getTipsColor();//チェックON
                else {//OFF
                    xData.ResetTipColor();
                    App.ColorComboBox(comboTextTip, xData.cTextTip);
                    App.ColorComboBox(comboBackTip, xData.cBackTip);
                    App.ColorComboBox(comboHeadTip, xData.cHeadTip);
                }
                setToolTip(groupBox2);
            }
        }
        /// <summary>
        /// Copies each combo's selected ColorData into xData, leaving a colour untouched when
        /// nothing is selected. It returns true only if at least one of the three colours changed,
        /// so callers refresh the preview only on a real change.
        /// </summary>
        private bool getBordColor() {
            var oldT = xData.cText; var oldB = xData.cBack; var oldW = xData.cWaku;

            var data = comboText.SelectedItem as ColorData;
            if (data != null) xData.cText = data.Code;
            data = comboBack.SelectedItem as ColorData;
            if (data != null) xData.cBack = data.Code;
            data = comboWaku.SelectedItem as ColorData;
            if (data != null) xData.cWaku = data.Code;

            return oldT != xData.cText || oldB != xData.cBack || oldW != xData.cWaku;
        }
        private bool getTipsColor() {
            var oldT = xData.cTextTip; var oldB = xData.cBackTip; var oldH = xData.cHeadTip;
            var data = comboTextTip.SelectedItem as ColorData;
            if (data != null) xData.cTextTip = data.Code;
            data = comboBackTip.SelectedItem as ColorData;
            if (data != null) xData.cBackTip = data.Code;
            data = comboHeadTip.SelectedItem as ColorData;
            if (data != null) xData.cHeadTip = data.Code;

            return oldT != xData.cTextTip || oldB != xData.cBackTip || oldH != xData.cHeadTip;
        }
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combo = sender as ComboBox;
            // Acts only while the dropdown is open, so selections set from code while it is closed
            // neither copy colours nor pop up the preview.
            if (!combo.IsDropDownOpen) return;

            if (getBordColor()) {
                setToolTip(groupBox1);
                showToolTip(groupBox1);
            }
        }
        private void comboTip_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox combo = sender as ComboBox;
            if (!combo.IsDropDownOpen) return;

            if (getTipsColor()) {
                setToolTip(groupBox2);
                showToolTip(groupBox2);
            }
        }
        /// <summary>
        /// Touch has no hover, so a tap opens a group's preview. The hit area is a strip 50 wide,
        /// offset from the group's margin by its checkbox's margin and as tall as the group box.
        /// For example, group left 10 plus checkbox left 5 gives x 15 to 65.
        /// </summary>
        private void control_TouchUp(object sender, TouchEventArgs e) {
            var body = new Rect(groupBox1.Margin.Left, groupBox1.Margin.Top, groupBox1.Width, groupBox1.Height);
            var tip = new Rect(groupBox2.Margin.Left, groupBox2.Margin.Top, groupBox2.Width, groupBox2.Height);
            var boly = new Rect(body.Left + groupBord.Margin.Left, body.Top + groupBord.Margin.Top, 50, groupBox1.Height);
            var bodyT = new Rect(tip.Left + groupTips.Margin.Left, tip.Top + groupTips.Margin.Top, 50, groupBox2.Height);
            var pos = e.GetTouchPoint(this).Position;
            if (boly.Contains(pos))
                showToolTip(groupBox1);
            if (bodyT.Contains(pos))
                showToolTip(groupBox2);
        }
        /// <summary>
        /// Opens the group's tooltip, then closes it 2000 ms later from a dispatcher callback. A
        /// group without a built ToolTip is ignored.
        /// </summary>
        private void showToolTip(GroupBox group) {
            ToolTip toolTip = group.ToolTip as ToolTip;
            if (toolTip == null) return;

            toolTip.IsOpen = true;
            Dispatcher.InvokeAsync(async () => {
                await Task.Delay(2000);
                toolTip.IsOpen = false;
            });
        }
    }
}
