using System;

namespace BDS.Time
{
    public static class DateTools
    {
        /// <summary>
        /// True on the statutory public holidays of Austria, where pharmacies use AMVS.
        /// </summary>
        public static bool IsFeiertag(DateTime date)
        {
            var d = date.Date;
            switch ((d.Month, d.Day))
            {
                case (1, 1):   // Neujahr
                case (1, 6):   // Heilige Drei Könige
                case (5, 1):   // Staatsfeiertag
                case (8, 15):  // Mariä Himmelfahrt
                case (10, 26): // Nationalfeiertag
                case (11, 1):  // Allerheiligen
                case (12, 8):  // Mariä Empfängnis
                case (12, 25): // Christtag
                case (12, 26): // Stefanitag
                    return true;
            }
            int offset = (d - Ostersonntag(d.Year)).Days;
            // Ostermontag, Christi Himmelfahrt, Pfingstmontag, Fronleichnam
            return offset == 1 || offset == 39 || offset == 50 || offset == 60;
        }

        /// <summary>
        /// Easter Sunday of the Gregorian calendar (anonymous Gregorian algorithm).
        /// </summary>
        public static DateTime Ostersonntag(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100;
            int d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31;
            int day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
