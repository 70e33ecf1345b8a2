using System;

namespace FlipCalendar
{
    /// <summary>
    /// 六曜と二十四節気。旧暦(太陰太陽暦)の月日は朔と中気から日本時間で求める。
    /// 朔は Meeus の月相の式、太陽黄経は略算式による
    /// </summary>
    public class Rokuyou
    {
        /// <summary>計算できる範囲(年)</summary>
        public const int MinYear = 1873;
        public const int MaxYear = 2100;

        private static readonly string[] s_Rokuyou = { "大安", "赤口", "先勝", "友引", "先負", "仏滅" };
        // 太陽黄経 0°(春分)から 15°ごと
        private static readonly string[] s_Sekki =
        {
            "春分", "清明", "穀雨", "立夏", "小満", "芒種", "夏至", "小暑", "大暑", "立秋", "処暑", "白露",
            "秋分", "寒露", "霜降", "立冬", "小雪", "大雪", "冬至", "小寒", "大寒", "立春", "雨水", "啓蟄",
        };
        private const double SynodicMonth = 29.530588861;
        private const double JstOffset = 9.0 / 24.0;

        /// <summary>
        /// 六曜を返し、sekki にその日の二十四節気(無ければ "")を返す。範囲外は両方 ""
        /// </summary>
        public string get(int year, int month, int day, out string sekki)
        {
            sekki = string.Empty;
            if (year < MinYear || MaxYear < year) return string.Empty;

            long jdn = DayNumber(year, month, day);
            int term = (int)Math.Floor(SunLongitude(Midnight(jdn + 1)) / 15.0);
            if (term != (int)Math.Floor(SunLongitude(Midnight(jdn)) / 15.0)) sekki = s_Sekki[term];

            LunarDate(jdn, out int lunarMonth, out int lunarDay);
            return s_Rokuyou[(lunarMonth + lunarDay) % 6];
        }

        /// <summary>
        /// 旧暦の月(閏月は元の月の番号)と日
        /// </summary>
        private static void LunarDate(long jdn, out int lunarMonth, out int lunarDay)
        {
            // 冬至を含む月が 11月。jdn 以前の冬至と次の冬至の間の朔を並べる
            int year = new DateTime((jdn - 1721426) * TimeSpan.TicksPerDay).Year;
            long solstice = SolsticeDay(year);
            if (jdn < solstice) solstice = SolsticeDay(--year);
            long nextSolstice = SolsticeDay(year + 1);

            long first = NewMoonOnOrBefore(solstice);
            long last = NewMoonOnOrBefore(nextSolstice);
            if (jdn >= last)
            {
                lunarMonth = 11;
                lunarDay = (int)(jdn - last) + 1;
                return;
            }

            int k = NewMoonIndex(first);
            var starts = new System.Collections.Generic.List<long> { first };
            while (starts[^1] < last) starts.Add(NewMoonDay(++k));

            // 13か月ある年は、中気を含まない最初の月が閏月
            int months = starts.Count - 1;
            int leap = -1;
            if (13 == months)
            {
                for (int i = 1; i < months && leap < 0; i++)
                {
                    if (!HasPrincipalTerm(starts[i], starts[i + 1])) leap = i;
                }
            }

            int n = 0, number = 11;
            while (starts[n + 1] <= jdn)
            {
                if (++n != leap) number = number % 12 + 1;
            }
            lunarMonth = number;
            lunarDay = (int)(jdn - starts[n]) + 1;
        }

        /// <summary>
        /// 月の初日から次の月の初日の前日までに中気(黄経 30°の倍数)があるか
        /// </summary>
        private static bool HasPrincipalTerm(long start, long end)
        {
            return Math.Floor(SunLongitude(Midnight(start)) / 30.0) != Math.Floor(SunLongitude(Midnight(end)) / 30.0);
        }

        /// <summary>
        /// その年の冬至の日(日本時間)
        /// </summary>
        private static long SolsticeDay(int year)
        {
            // 12月22日から黄経 270°へ寄せる
            double t = DayNumber(year, 12, 22);
            for (int i = 0; i < 5; i++)
            {
                double diff = 270.0 - SunLongitude(t);
                diff -= 360.0 * Math.Round(diff / 360.0);
                t += diff / 360.0 * 365.2422;
            }
            return JstDay(t);
        }

        private static long NewMoonOnOrBefore(long jdn)
        {
            int k = (int)Math.Floor((jdn - 2451550.1) / SynodicMonth);
            while (NewMoonDay(k) > jdn) k--;
            while (NewMoonDay(k + 1) <= jdn) k++;
            return NewMoonDay(k);
        }

        private static int NewMoonIndex(long day)
        {
            int k = (int)Math.Round((day - 2451550.1) / SynodicMonth);
            while (NewMoonDay(k) < day) k++;
            while (NewMoonDay(k) > day) k--;
            return k;
        }

        private static long NewMoonDay(int k)
        {
            return JstDay(NewMoon(k));
        }

        /// <summary>
        /// k 番目の朔のユリウス日 (k=0 が 2000年1月6日)
        /// </summary>
        private static double NewMoon(int k)
        {
            double T = k / 1236.85;
            double jde = 2451550.09766 + SynodicMonth * k + 0.00015437 * T * T - 0.000000150 * T * T * T + 0.00000000073 * T * T * T * T;
            double E = 1 - 0.002516 * T - 0.0000074 * T * T;
            double M = Rad(2.5534 + 29.10535670 * k - 0.0000014 * T * T - 0.00000011 * T * T * T);
            double Mp = Rad(201.5643 + 385.81693528 * k + 0.0107582 * T * T + 0.00001238 * T * T * T - 0.000000058 * T * T * T * T);
            double F = Rad(160.7108 + 390.67050284 * k - 0.0016118 * T * T - 0.00000227 * T * T * T + 0.000000011 * T * T * T * T);
            double Om = Rad(124.7746 - 1.56375588 * k + 0.0020672 * T * T + 0.00000215 * T * T * T);

            jde += -0.40720 * Math.Sin(Mp) + 0.17241 * E * Math.Sin(M) + 0.01608 * Math.Sin(2 * Mp)
                 + 0.01039 * Math.Sin(2 * F) + 0.00739 * E * Math.Sin(Mp - M) - 0.00514 * E * Math.Sin(Mp + M)
                 + 0.00208 * E * E * Math.Sin(2 * M) - 0.00111 * Math.Sin(Mp - 2 * F) - 0.00057 * Math.Sin(Mp + 2 * F)
                 + 0.00056 * E * Math.Sin(2 * Mp + M) - 0.00042 * Math.Sin(3 * Mp) + 0.00042 * E * Math.Sin(M + 2 * F)
                 + 0.00038 * E * Math.Sin(M - 2 * F) - 0.00024 * E * Math.Sin(2 * Mp - M) - 0.00017 * Math.Sin(Om)
                 - 0.00007 * Math.Sin(Mp + 2 * M) + 0.00004 * Math.Sin(2 * Mp - 2 * F) + 0.00004 * Math.Sin(3 * M)
                 + 0.00003 * Math.Sin(Mp + M - 2 * F) + 0.00003 * Math.Sin(2 * Mp + 2 * F) - 0.00003 * Math.Sin(Mp + M + 2 * F)
                 + 0.00003 * Math.Sin(Mp - M + 2 * F) - 0.00002 * Math.Sin(Mp - M - 2 * F) - 0.00002 * Math.Sin(3 * Mp + M)
                 + 0.00002 * Math.Sin(4 * Mp);

            // 惑星による補正
            double[] a =
            {
                299.77 + 0.107408 * k - 0.009173 * T * T, 251.88 + 0.016321 * k, 251.83 + 26.651886 * k,
                349.42 + 36.412478 * k, 84.66 + 18.206239 * k, 141.74 + 53.303771 * k, 207.14 + 2.453732 * k,
                154.84 + 7.306860 * k, 34.52 + 27.261239 * k, 207.19 + 0.121824 * k, 291.34 + 1.844379 * k,
                161.72 + 24.198154 * k, 239.56 + 25.513099 * k, 331.55 + 3.592518 * k,
            };
            double[] c = { 325, 165, 164, 126, 110, 62, 60, 56, 47, 42, 40, 37, 35, 23 };
            for (int i = 0; i < a.Length; i++) jde += c[i] * 0.000001 * Math.Sin(Rad(a[i]));
            return jde;
        }

        /// <summary>
        /// 太陽の視黄経(度, 0～360)
        /// </summary>
        private static double SunLongitude(double jd)
        {
            double T = (jd - 2451545.0) / 36525.0;
            double L0 = 280.46646 + 36000.76983 * T + 0.0003032 * T * T;
            double M = Rad(357.52911 + 35999.05029 * T - 0.0001537 * T * T);
            double C = (1.914602 - 0.004817 * T - 0.000014 * T * T) * Math.Sin(M)
                     + (0.019993 - 0.000101 * T) * Math.Sin(2 * M) + 0.000289 * Math.Sin(3 * M);
            double omega = Rad(125.04 - 1934.136 * T);
            double lambda = L0 + C - 0.00569 - 0.00478 * Math.Sin(omega);
            return (lambda % 360.0 + 360.0) % 360.0;
        }

        private static double Rad(double degree)
        {
            return degree * Math.PI / 180.0;
        }

        /// <summary>日本時間の日の 0時のユリウス日</summary>
        private static double Midnight(long jdn)
        {
            return jdn - 0.5 - JstOffset;
        }

        /// <summary>ユリウス日の時刻を含む日本時間の日の通日</summary>
        private static long JstDay(double jd)
        {
            return (long)Math.Floor(jd + JstOffset + 0.5);
        }

        /// <summary>グレゴリオ暦の日の通日(ユリウス日数)</summary>
        private static long DayNumber(int year, int month, int day)
        {
            return new DateTime(year, month, day).Ticks / TimeSpan.TicksPerDay + 1721426;
        }
    }
}
