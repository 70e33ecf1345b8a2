using System.Windows.Media;

namespace FlipCalendar
{
	/// <summary>
	/// カレンダー注釈枠データ
	/// </summary>
	public class TipData
	{
		/// <summary>
		/// 注釈枠文字色
		/// </summary>
		public Color cTextTip { get; set; }
		/// <summary>
		/// 注釈枠背景色
		/// </summary>
		public Color cBackTip { get; set; }
		/// <summary>
		/// 注釈枠ヘッダー色
		/// </summary>
		public Color cHeadTip { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TipData()
		{
			// Tip colours start from the user's saved defaults, not fixed values.
			ResetTipColor();
		}

		/// <summary>
		/// 注釈枠をリセット
		/// </summary>
		public void ResetTipColor()
		{
			// The three tip colours are read from the saved settings each time, so a later
			// settings change takes effect on the next reset.
			cHeadTip = Properties.Settings.Default.HeadTip;
			cTextTip = Properties.Settings.Default.TextTip;
			cBackTip = Properties.Settings.Default.BackTip;
		}

		/// <summary>
		/// 注釈枠色がリセット状態ならTrue
		/// </summary>
		/// <returns></returns>
		public bool IsResetTipColor()
		{
			// All three colours must match the current saved settings. If the settings change
			// after a reset, this returns false.
			return (cHeadTip == Properties.Settings.Default.HeadTip)
				&& (cTextTip == Properties.Settings.Default.TextTip)
				&& (cBackTip == Properties.Settings.Default.BackTip);
		}
	}
}
