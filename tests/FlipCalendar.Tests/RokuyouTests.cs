using FlipCalendar;
using Xunit;

namespace FlipCalendar.Tests
{
    public class RokuyouTests
    {
        [Theory]
        [InlineData(2024, 1, 1, "赤口")]      // 旧暦 11月20日
        [InlineData(2025, 1, 1, "先勝")]      // 旧暦 12月2日
        [InlineData(2024, 2, 10, "先勝")]     // 旧正月
        [InlineData(2023, 3, 22, "友引")]     // 閏2月1日: 閏月は元の月の番号で数える
        [InlineData(2023, 4, 20, "先負")]     // 閏月の次の 3月1日
        [InlineData(2025, 7, 25, "赤口")]     // 閏6月1日
        public void RokuyouFollowsTheLunisolarDate(int year, int month, int day, string expected)
        {
            Assert.Equal(expected, new Rokuyou().get(year, month, day, out _));
        }

        [Theory]
        [InlineData(2024, 3, 20, "春分")]
        [InlineData(2024, 6, 21, "夏至")]
        [InlineData(2024, 12, 21, "冬至")]
        [InlineData(2025, 2, 3, "立春")]
        [InlineData(2024, 2, 4, "立春")]
        public void SekkiFallsOnItsDayInJapanTime(int year, int month, int day, string expected)
        {
            new Rokuyou().get(year, month, day, out string sekki);
            Assert.Equal(expected, sekki);
        }

        [Fact]
        public void OrdinaryDayHasNoSekki()
        {
            new Rokuyou().get(2024, 3, 21, out string sekki);
            Assert.Equal(string.Empty, sekki);
        }

        [Theory]
        [InlineData(Rokuyou.MinYear - 1, 3, 21)]
        [InlineData(Rokuyou.MaxYear + 1, 3, 20)]
        public void OutsideTheComputableRangeBothAreEmpty(int year, int month, int day)
        {
            Assert.Equal(string.Empty, new Rokuyou().get(year, month, day, out string sekki));
            Assert.Equal(string.Empty, sekki);
        }
    }
}
