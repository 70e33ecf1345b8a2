namespace FlipCalendar
{
	/// <summary>
	/// メモ変更を通知したい時の情報
	/// </summary>
	public class MemoEventArgs
	{
		/// <summary>
		/// メモ情報
		/// </summary>
		public MemoData Data { get; private set; }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data"></param>
		public MemoEventArgs(MemoData data)
		{
			// This holds the caller's MemoData object itself, so changes to it are visible to the
			// receiver.
			Data = data;
		}
	}
}
