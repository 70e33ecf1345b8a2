/*
 * Checks that Rokuyou.get returns the rokuyou for a Gregorian date and gives the solar term
 * through its out parameter, or an empty string when the day has none. A year past Rokuyou.MaxYear
 * gives empty strings for both.
 */
using FlipCalendar;
using Xunit;

namespace FlipCalendar.Tests
{
    public class RokuyouTests
    {
        [Theory]
        [InlineData(2024, 1, 1, "赤口")]      // 旧暦 11月20日
        [InlineData(2023, 3, 22, "友引")]     // 閏2月1日: 閏月は元の月の番号で数える
        [InlineData(2023, 4, 20, "先負")]     // 閏月の次の 3月1日
        public void RokuyouFollowsTheLunisolarDate(int year, int month, int day, string expected)
        {
            // The discard drops the solar term, since only the rokuyou is checked.
            Assert.Equal(expected, new Rokuyou().get(year, month, day, out _));
        }

        [Fact]
        public void SekkiFallsOnItsDayInJapanTime()
        {
            new Rokuyou().get(2024, 6, 21, out string sekki);
            Assert.Equal("夏至", sekki);
        }

        [Fact]
        public void OrdinaryDayHasNoSekki()
        {
            new Rokuyou().get(2024, 3, 21, out string sekki);
            Assert.Equal(string.Empty, sekki);
        }

        [Fact]
        public void OutsideTheComputableRangeBothAreEmpty()
        {
            Assert.Equal(string.Empty, new Rokuyou().get(Rokuyou.MaxYear + 1, 3, 20, out string sekki));
            Assert.Equal(string.Empty, sekki);
        }
    }
}
