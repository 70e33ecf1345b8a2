/*
 * Checks the holiday table in Data/Anniversary.xml in the test output folder, where each Data
 * element carries a Date string in yyyyMMdd form, a Name and a Holiday attribute. The table is
 * read once into a static array, and NameOn looks up a date in it. The tests check the year span,
 * the Holiday flag, known named days and days that were moved away.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace FlipCalendar.Tests
{
    /// <summary>
    /// Resources/Anniversary.xml, which Anniversary.LoadHoliday reads when the holiday page can't be fetched.
    /// </summary>
    public class HolidayTableTests
    {
        /// <summary>
        /// Loaded once when the class is first used, so a missing file fails every test in the
        /// class with a type-initialization error.
        /// </summary>
        private static readonly XElement[] s_Data =
            XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Data", "Anniversary.xml")).Root.Elements("Data").ToArray();

        private static string NameOn(string date)
        {
            // SingleOrDefault gives null when no entry has the date and throws when two entries
            // share it, so a duplicate date fails the test too.
            return s_Data.Where(d => (string)d.Element("Date") == date).Select(d => (string)d.Element("Name")).SingleOrDefault();
        }

        [Fact]
        public void EveryYearThatSaveHolidayExportsIsThere()
        {
            // Distinct keeps first-seen order, so the comparison below also needs the years in
            // ascending order, 2001 through 2029.
            var years = s_Data.Select(d => ((string)d.Element("Date")).Substring(0, 4)).Distinct().ToArray();
            Assert.Equal(Enumerable.Range(2001, 29).Select(y => y.ToString()), years);
            // A missing Holiday attribute casts to null and fails here.
            Assert.All(s_Data, d => Assert.Equal("True", (string)d.Attribute("Holiday")));
        }

        [Theory]
        [InlineData("20240212", "振替休日")]          // 建国記念の日が日曜
        [InlineData("20090506", "振替休日")]          // 5月3日が日曜: 次の休日でない日
        [InlineData("20260922", "国民の休日")]        // 敬老の日と秋分の日に挟まれた日
        [InlineData("20190501", "天皇の即位の日")]
        [InlineData("20200724", "スポーツの日")]      // 2020年だけの移動
        [InlineData("20030721", "海の日")]            // 7月第3月曜
        [InlineData("20181223", "天皇誕生日")]
        public void HolidayRulesGiveTheKnownDays(string date, string name)
        {
            Assert.Equal(name, NameOn(date));
        }

        [Theory]
        [InlineData("20191223")]   // 天皇誕生日は 2020年から 2月23日
        [InlineData("20201012")]   // 2020年のスポーツの日は 7月
        public void DaysThatAreNoLongerHolidaysAreAbsent(string date)
        {
            Assert.Null(NameOn(date));
        }
    }
}
