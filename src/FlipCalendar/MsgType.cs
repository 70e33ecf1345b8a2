/*
 * Message kinds given distinct single-bit values, combinable as bit flags.
 */
namespace FlipCalendar
{
    public enum MsgType
    {
        None = 0x00,
        Notify = 0x01,
        Seconds = 0x02,
        Minute = 0x04,
        Hour = 0x08,
        M10 = 0x10,
    };
}
