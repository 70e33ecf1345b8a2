namespace FlipCalendar
{
	/// <summary>
	/// メッセージを送る情報
	/// </summary>
	public class MsgEventArgs
	{
		/// <summary>
		/// 送りメッセージ種別
		/// </summary>
		public MsgType Type { get; private set; }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="type"></param>
		public MsgEventArgs(MsgType type)
		{
			// The message type is fixed when the object is built; it has only a private setter.
			Type = type;
		}
	}
}
