/*
 * Holds one calendar day's date, holiday flag and name.
 */
namespace FlipCalendar
{
    internal class DayType
    {
        public int nYear;
        public int nMonth;
        public int nDay;
        public bool bHoliday;
        public string Name;
    }
}
