/*
 * Holds a region code's display title and its code value.
 */
namespace FlipCalendar
{
    /// <summary>
    /// 地域コード
    /// </summary>
    public class LocalCode
    {
        public string Title { get; set; }
        public string Code { get; set; }
    }
}
