using System;
namespace Dalnevia
{
    /// <summary>
    /// Static helpers only. Every week number here is Monday-based, and a week belongs to the year
    /// that holds its Thursday, whatever FirstDayOfWeek a caller passes for locating the first or
    /// last day.
    /// </summary>
    public class DateTimeSupport
    {
        /// <summary>
        /// One-year cache behind GetHolidaysForPeriod(int). It holds only the most recent year, so
        /// alternating between two years rebuilds the array on each call.
        /// </summary>
        private static DateTime[] _Last_GetHolidaysForPeriod = null;
        /// <summary>
        /// -1 can never match a real year, because DateTime only accepts years 1 to 9999. This
        /// forces a build on the first call.
        /// </summary>
        private static int _Last_GetHolidaysForPeriod_Year = -1;
/// <summary>
/// Return the first day of the current month
/// </summary>
/// <returns></returns>
        public static System.DateTime GetFirstDayOfMonth()
        {
            // DateTime.Today has no time of day, so the parameterless overloads return midnight
            // values. The overloads that take a reference keep the reference's time of day.
            return GetFirstDayOfMonth(DateTime.Today);
        }
/// <summary>
/// Return the first day of the month from a specific date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static System.DateTime GetFirstDayOfMonth(System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // Moves back Day-1 days and keeps the time of day. For example, 2024-03-17 minus 16
            // days gives 2024-03-01.
            DtRes = DtRes.AddDays(-reference.Day + 1);
            return DtRes;
        }
/// <summary>
/// Return the last day of the current month
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfMonth()
        {
            return GetLastDayOfMonth(DateTime.Today);
        }
/// <summary>
/// Return the last day of the month from a specific date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfMonth(System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // Step to the 1st before AddMonths. Starting from 2024-01-31, AddMonths(1) clamps to
            // 02-29, and taking one day off would give 02-28. From 01-01 the steps are 02-01 and
            // then 01-31.
            DtRes = DtRes.AddDays(-reference.Day + 1);
            DtRes = DtRes.AddMonths(1);
            DtRes = DtRes.AddDays(-1);
            return DtRes;
        }
/// <summary>
/// Return the first day of the current year
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfYear()
        {
            return GetFirstDayOfYear(DateTime.Today);
        }
/// <summary>
/// Return the first day of the year from a specific date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfYear(System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // DayOfYear 60 (2024-02-29) minus 59 days gives 2024-01-01.
            DtRes = DtRes.AddDays(-reference.DayOfYear + 1);
            return DtRes;
        }
/// <summary>
/// Return the last day of the current year
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfYear()
        {
            return GetLastDayOfYear(DateTime.Today);
        }
/// <summary>
/// Return the last day of the year from a specific date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfYear(System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // Starting from 01-01 avoids AddYears clamping a 29 February reference. The steps are
            // 01-01, then 01-01 of the next year, then 12-31.
            DtRes = DtRes.AddDays(-reference.DayOfYear + 1);
            DtRes = DtRes.AddYears(1);
            DtRes = DtRes.AddDays(-1);
            return DtRes;
        }
/// <summary>
/// Return the first day of the week of the current date, assuming Monday as first day of the week
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek()
        {
            return GetFirstDayOfWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the first day of the week of the current day, assuming a FirstDayOfWeek as first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetFirstDayOfWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the first day of the week of the given day, assuming Monday as first day of the week
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek(System.DateTime reference)
        {
            return GetFirstDayOfWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the first day of the week of the given day, assuming a FirstDayOfWeek as first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // Walks back at most 6 days. A reference already on FirstDayOfWeek is returned
            // unchanged.
            while ((DtRes.DayOfWeek != FirstDayOfWeek))
            {
                DtRes = DtRes.AddDays(-1);
            }
            return DtRes;
        }
/// <summary>
/// Return the first day of the specific week and specific year, assuming Monday is the first day of the week
/// </summary>
/// <param name="week">Week number</param>
/// <param name="year">Year number</param>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek(int week, int year)
        {
            return GetFirstDayOfWeek(System.DayOfWeek.Monday, week, year);
        }
/// <summary>
/// Return the first day of the specific week and specific year, assuming a FirstDayOfWeek is the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="week">Week number</param>
/// <param name="year">Year number</param>
/// <returns></returns>
        public static DateTime GetFirstDayOfWeek(System.DayOfWeek FirstDayOfWeek, int week, int year)
        {
            // Jan 1 may sit in week 52 or 53 of the previous year. For example, 2021-01-01 is week
            // 53, so the loop lands on 2021-01-08 (week 1) and the Monday of week 1 is 2021-01-04.
            // A week of 0 or less steps backwards, and a week past the year's last week lands in
            // the following year.
            System.DateTime DtRes = new System.DateTime(year, 1, 1);
            // At most one step is needed, since a date 7 days after a date in week 52 or 53 always
            // falls in week 1.
            while ((DateTimeSupport.GetWeekOfTheYear(DtRes) != 1))
            {
                DtRes = DtRes.AddDays(7);
            }
            // DtRes now falls within the first week of the given year
            // Now, go to the "week" first
            DtRes = DtRes.AddDays(7 * (week - 1));
            // Now, we must return the first day of this week
            DtRes = GetFirstDayOfWeek(FirstDayOfWeek, DtRes);
            return DtRes;
        }
/// <summary>
/// Return the last day of the week of the current date, assuming Monday as first day of the week
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek()
        {
            return GetLastDayOfWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the last day of the week of the current date, assuming FirstDayOfWeek as first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetLastDayOfWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the last day of the week of the given date, assuming Monday as first day of the week
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek(System.DateTime reference)
        {
            return GetLastDayOfWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the last day of the week of the given date, assuming FirstDayOfWeek as first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            System.DateTime DtRes = reference;
            // Starting one day ahead makes a reference on the day before FirstDayOfWeek return
            // itself. For a Monday start, a Sunday reference returns that same Sunday. The result
            // is at most 6 days later.
            DtRes = DtRes.AddDays(1);
            while ((DtRes.DayOfWeek != FirstDayOfWeek))
            {
                DtRes = DtRes.AddDays(1);
            }
            DtRes = DtRes.AddDays(-1);
            return DtRes;
        }
/// <summary>
/// Return the last day of the specific week and specific year, assuming Monday is the first day of the week
/// </summary>
/// <param name="week">Week number</param>
/// <param name="year">Year number</param>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek(int week, int year)
        {
            return GetLastDayOfWeek(System.DayOfWeek.Monday, week, year);
        }
/// <summary>
/// Return the last day of the specific week and specific year, assuming a FirstDayOfWeek is the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="week">Week number</param>
/// <param name="year">Year number</param>
/// <returns></returns>
        public static DateTime GetLastDayOfWeek(System.DayOfWeek FirstDayOfWeek, int week, int year)
        {
            // Same week-1 search as in GetFirstDayOfWeek(DayOfWeek, int, int), so both ends of a
            // given week are located from the same Monday-based numbering.
            System.DateTime DtRes = new System.DateTime(year, 1, 1);
            while ((DateTimeSupport.GetWeekOfTheYear(DtRes) != 1))
            {
                DtRes = DtRes.AddDays(7);
            }
            // DtRes now falls within the first week of the given year
            // Now, go to the "week" first
            DtRes = DtRes.AddDays(7 * (week - 1));
            // Now, we must return the last day of this week
            DtRes = GetLastDayOfWeek(FirstDayOfWeek, DtRes);
            return DtRes;
        }
/// <summary>
/// Return the first day of the next month from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextMonth()
        {
            return GetFirstDayOfNextMonth(DateTime.Today);
        }
/// <summary>
/// Return the first day of the next month from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextMonth(System.DateTime reference)
        {
            // AddMonths clamps a day that does not exist; 2024-01-31 becomes 2024-02-29. Taking
            // the first day afterwards makes the clamp harmless.
            return GetFirstDayOfMonth(reference.AddMonths(1));
        }
/// <summary>
/// Return the last day of the next month from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfNextMonth()
        {
            return GetLastDayOfNextMonth(DateTime.Today);
        }
/// <summary>
/// Return the last day of the next month from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfNextMonth(System.DateTime reference)
        {
            // 2024-01-31 plus one month clamps to 2024-02-29, which still lies in February, so the
            // last day found is correct.
            return GetLastDayOfMonth(reference.AddMonths(1));
        }
/// <summary>
/// Return the first day of the next year from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextYear()
        {
            return GetFirstDayOfNextYear(DateTime.Today);
        }
/// <summary>
/// Return the first day of the next year from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextYear(System.DateTime reference)
        {
            return GetFirstDayOfYear(reference.AddYears(1));
        }
/// <summary>
/// Return the last day of the next year from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfNextYear()
        {
            return GetLastDayOfNextYear(DateTime.Today);
        }
/// <summary>
/// Return the las day of the next year from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfNextYear(System.DateTime reference)
        {
            return GetLastDayOfYear(reference.AddYears(1));
        }
/// <summary>
/// Return the first day of the next week from the current date, assuming Monday as the first day of week
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextWeek()
        {
            return GetFirstDayOfNextWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the first day of the next week, assuming FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetFirstDayOfNextWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the first day of the next week from a given date, assuming Monday as the first day of week
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextWeek(System.DateTime reference)
        {
            return GetFirstDayOfNextWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the first day of the next week from a given date, assuming FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfNextWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            // Jumping 7 days always lands in the next week; walking back then finds its first day.
            return GetFirstDayOfWeek(FirstDayOfWeek, reference.AddDays(7));
        }
/// <summary>
/// Return the last day of the next week from the current date, assuming Monday as the first day of week
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfNextWeek()
        {
            return GetLastDayOfNextWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the last day of the next week, assuming FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetLastDayOfNextWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetLastDayOfNextWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the last day of the next week from a given date, assuming Monday as the first day of week
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfNextWeek(System.DateTime reference)
        {
            return GetLastDayOfNextWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the last day of the next week from a given date, assuming FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfNextWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            return GetLastDayOfWeek(FirstDayOfWeek, reference.AddDays(7));
        }
/// <summary>
/// Return the first day of the previous month from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousMonth()
        {
            return GetFirstDayOfPreviousMonth(DateTime.Today);
        }
/// <summary>
/// Return the first day of the previous month from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousMonth(System.DateTime reference)
        {
            return GetFirstDayOfMonth(reference.AddMonths(-1));
        }
/// <summary>
/// Return the last day of the previous month from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousMonth()
        {
            return GetLastDayOfPreviousMonth(DateTime.Today);
        }
/// <summary>
/// Return the last day of the previous month from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousMonth(System.DateTime reference)
        {
            return GetLastDayOfMonth(reference.AddMonths(-1));
        }
/// <summary>
/// Return the first day of the previous year from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousYear()
        {
            return GetFirstDayOfPreviousYear(DateTime.Today);
        }
/// <summary>
/// Return the first day of the previous year from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousYear(System.DateTime reference)
        {
            return GetFirstDayOfYear(reference.AddYears(-1));
        }
/// <summary>
/// Return the last day of the previous year from the current date
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousYear()
        {
            return GetLastDayOfPreviousYear(DateTime.Today);
        }
/// <summary>
/// Return the last day of the previous year from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousYear(System.DateTime reference)
        {
            return GetLastDayOfYear(reference.AddYears(-1));
        }
/// <summary>
/// Return the first day of the previous week from the current date, assuming Monday as the first day of the week
/// </summary>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousWeek()
        {
            return GetFirstDayOfPreviousWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the first day of the previous week, assuming FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetFirstDayOfPreviousWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the first day of the previous week from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousWeek(System.DateTime reference)
        {
            return GetFirstDayOfPreviousWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the first day of the previous week from the current date with a given first day of week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetFirstDayOfPreviousWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            return GetFirstDayOfWeek(FirstDayOfWeek, reference.AddDays(-7));
        }
/// <summary>
/// Return the last day of the previous week from the current date, assuming Monday day as the first day of the week
/// </summary>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousWeek()
        {
            return GetLastDayOfPreviousWeek(System.DayOfWeek.Monday, DateTime.Today);
        }
/// <summary>
/// Return the last day of the previous week from the current date with a specific FirstDayOfWeek as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousWeek(System.DayOfWeek FirstDayOfWeek)
        {
            return GetLastDayOfPreviousWeek(FirstDayOfWeek, DateTime.Today);
        }
/// <summary>
/// Return the last day of the previous week from a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousWeek(System.DateTime reference)
        {
            return GetLastDayOfPreviousWeek(System.DayOfWeek.Monday, reference);
        }
/// <summary>
/// Return the last day of the previous week from a given date using a specific given as the first day of the week
/// </summary>
/// <param name="FirstDayOfWeek">Day of the week that will be considered the first day of the week</param>
/// <param name="reference"></param>
/// <returns></returns>
        public static DateTime GetLastDayOfPreviousWeek(System.DayOfWeek FirstDayOfWeek, System.DateTime reference)
        {
            return GetLastDayOfWeek(FirstDayOfWeek, reference.AddDays(-7));
        }
/// <summary>
/// Return the number (1 to 53) of the week of the current date
/// </summary>
/// <returns></returns>
        public static int GetWeekOfTheYear()
        {
            return GetWeekOfTheYear(System.DateTime.Today);
        }
/// <summary>
/// Return the number (1 to 53) of the week of a given date
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static int GetWeekOfTheYear(System.DateTime reference)
        {
            int nYear = 0;
            return GetWeekOfTheYear(reference, out nYear);
        }
/// <summary>
/// Return the number (1 to 53) of the week of a given date, as well the YEAR number that the week belongs to.
/// A year might be composed partially by week of the previous year or by week of the next year.
/// </summary>
/// <param name="reference">Reference date</param>
/// <param name="year">OUTPUT, the year of the week</param>
/// <returns></returns>
        public static int GetWeekOfTheYear(System.DateTime reference, out int year)
        {
            // year starts as the calendar year and is adjusted just before returning. A January
            // date in week 52 or 53 belongs to the previous year, and a December date in week 1
            // belongs to the next year.
            year = reference.Year;
            int nResWeek = 0;
            int nDays = 0;
            // The week with the Jueves (Thursday) (DayOfWeek.Thursday) is the week of the year
            System.DateTime DtThurFirst = DateTimeSupport.GetFirstDayOfWeek(System.DayOfWeek.Monday, reference).AddDays(3);
            // Obtener el número de día de esa semana
            System.Int32 nDay = DtThurFirst.DayOfYear;
            // El primer día está en la primera semana así que dividiendo por 7 y redondeando obtenemos la semana
            System.DateTime DtFirstDayOfYear = DateTimeSupport.GetFirstDayOfYear(reference);
            // Week n's Thursday has a DayOfYear between 7n-6 and 7n, so Ceiling(day/7) gives n.
            // The switch only matters when that Thursday lies in the previous year, which can
            // happen only when Jan 1 is a Friday, Saturday or Sunday.
            switch (DtFirstDayOfYear.DayOfWeek)
            {
                case System.DayOfWeek.Monday:
                case System.DayOfWeek.Tuesday:
                case System.DayOfWeek.Wednesday:
                case System.DayOfWeek.Thursday:
                    // For example, 2020-01-01 (Wednesday) has its Thursday on 2020-01-02, which is
                    // day 2, and Ceiling(2/7) = 1.
                    nResWeek = (int)System.Math.Ceiling(nDay / 7d);
                    break;
                case System.DayOfWeek.Sunday:
                case System.DayOfWeek.Friday:
                case System.DayOfWeek.Saturday:
                    // For example, 2021-01-01 (Friday) has its Thursday on 2020-12-31. The
                    // recursion on that date returns Ceiling(366/7) = 53, and year then becomes
                    // 2020.
                    if (DtThurFirst.Year == reference.Year)
                        nResWeek = (int)System.Math.Ceiling(nDay / 7d);
                    else
                        nResWeek = DateTimeSupport.GetWeekOfTheYear(DtThurFirst);
                    break;
            }
            // Special last and first week of year check given a reference date in January or December
            if (nResWeek > 50 && reference.Month == 1)
                year = year - 1;
            else if (nResWeek == 1 && reference.Month == 12)
                year = year + 1;
            return nResWeek;
        }
/// <summary>
/// Return the age from a birth date, based on the current moment
/// </summary>
/// <param name="birthdate"></param>
/// <returns></returns>
        public static int Age(System.DateTime birthdate)
        {
            return Age(birthdate, DateTime.Today);
        }
/// <summary>
/// Return the age from birth date from a given reference
/// </summary>
/// <param name="birthdate"></param>
/// <param name="reference"></param>
/// <returns></returns>
        public static int Age(System.DateTime birthdate, System.DateTime reference)
        {
            System.DateTime today = reference.Date;
            int age = today.Year - birthdate.Year;
            // Birth 2000-03-15 with reference 2024-03-14 gives 24, but 2000-03-14 is earlier than
            // the birth date, so the result is 23. A 29 February birth gains a year on 1 March in
            // common years.
            if (birthdate > today.AddYears(-age))
                age--;
            return age;
        }
/// <summary>
/// Retorna TRUE is the Year is considered a leap year
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static bool IsLeapYear(System.DateTime reference)
        {
            return IsLeapYear(reference.Year);
        }
/// <summary>
/// Retorna TRUE is the Year is considered a leap year
/// </summary>
/// <param name="yyyy"></param>
/// <returns></returns>
        public static bool IsLeapYear(int yyyy)
        {
            // Gregorian rule: 1900 is not a leap year, while 2000 and 2024 are.
            if (yyyy % 4 == 0 && yyyy % 100 != 0 || yyyy % 400 == 0) // http://support.microsoft.com/kb/214019
                return true;
            return false;
        }
/// <summary>
/// Return True if the current moment is included in the given range
/// The end is included in the range
/// </summary>
/// <param name="start"></param>
/// <param name="end"></param>
/// <returns></returns>
        public static bool IsBetween(System.DateTime start, System.DateTime end)
        {
            // Uses Now, with its time of day, unlike the other parameterless overloads, which use
            // Today.
            return IsBetween(start, System.DateTime.Now, end);
        }
/// <summary>
/// Return True if the testing value is included in the given range
/// The end is included in the range
/// </summary>
/// <param name="start"></param>
/// <param name="testingValue"></param>
/// <param name="end"></param>
/// <returns></returns>
        public static bool IsBetween(System.DateTime start, System.DateTime testingValue, System.DateTime end)
        {
            return IsBetween(start, testingValue, end, true);
        }
/// <summary>
/// Return True if the testing value is included in the given range considering the fact that end day is included or not in the range
/// </summary>
/// <param name="start"></param>
/// <param name="testingValue"></param>
/// <param name="end"></param>
/// <param name="endDayIsIncluded">Indicates if the end day is included in the range or not</param>
/// <returns></returns>
        public static bool IsBetween(System.DateTime start, System.DateTime testingValue, System.DateTime end, bool endDayIsIncluded)
        {
            // Return true if the datetime is >= the start date and <= end date
            if (endDayIsIncluded)
                return start <= testingValue && testingValue <= end;
            else
                return start <= testingValue && testingValue < end;
        }

        /// <summary>
        /// Return True is a given test stay is included in a given season range considering that range of season are variables (in dd/MM but NOT yy)
        /// </summary>
        /// <param name="dayMonth_Season_Start">The start of season without year, i.e. 26/06/1900</param>
        /// <param name="dayMonth_Season_End">The end of season without year, i.e. 02/01/1900</param>
        /// <param name="testStay_Start">The start of the stay to test if it is include in the season range</param>
        /// <param name="testStay_End">The end of the stay to test if it is include in the season range</param>
        /// <returns>True if it is included in the season empirically tested or False if not</returns>
        public static bool IsStayIncludedInSeason(System.DateTime dayMonth_Season_Start, System.DateTime dayMonth_Season_End, System.DateTime testStay_Start, System.DateTime testStay_End)
        {
            return IsStayIncludedInSeason(dayMonth_Season_Start, dayMonth_Season_End, testStay_Start, testStay_End, true);
        }
/// <summary>
/// Return True is a given test stay is included in a given season range considering that range of season are variables (in dd/MM but NOT yy) 
/// </summary>
/// <param name="dayMonth_Season_Start">The start of season without year, i.e. 26/06/1900</param>
/// <param name="dayMonth_Season_End">The end of season without year, i.e. 02/01/1900</param>
/// <param name="testStay_Start">The start of the stay to test if it is include in the season range</param>
/// <param name="testStay_End">The end of the stay to test if it is include in the season range</param>
/// <param name="seasonEndDayIsIncluded">Indicates if the end day of the season is included or not in the season range</param>
/// <returns>True if it is included in the season empirically tested or False if not</returns>
        public static bool IsStayIncludedInSeason(System.DateTime dayMonth_Season_Start, System.DateTime dayMonth_Season_End, System.DateTime testStay_Start, System.DateTime testStay_End, bool seasonEndDayIsIncluded)
        {
            // Rebases the season end onto the start's year, so a season that wraps the year end,
            // such as 26/06 to 02/01, becomes 1900-06-26 to 1901-01-02. An end on 29/02 throws
            // unless the start's year is a leap year.
            dayMonth_Season_End = new System.DateTime(dayMonth_Season_Start.Year, dayMonth_Season_End.Month, dayMonth_Season_End.Day);
            // End cannot be lower than the start
            while ((dayMonth_Season_End < dayMonth_Season_Start))
            {
                // Year increment
                dayMonth_Season_End = dayMonth_Season_End.AddYears(1);
            }
            // Some direction stuff
            int iDirAdd = 1;
            // The direction is fixed once: the season window moves forward for a stay after the
            // season start, and backward otherwise.
            if ((dayMonth_Season_Start > testStay_Start))
                iDirAdd = -1;
            // Shifts the whole window one year at a time until it contains the stay start. This is
            // one iteration per year of distance.
            while (!(DateTimeSupport.IsBetween(dayMonth_Season_Start, testStay_Start, dayMonth_Season_End, seasonEndDayIsIncluded)))
            {
                if ((iDirAdd > 0))
                {
                    // The window has just passed the stay start without containing it, so the stay
                    // starts in the gap between seasons.
                    if ((dayMonth_Season_Start > testStay_Start))
                        return false;
                }
                else
                {
                    if ((dayMonth_Season_Start < testStay_Start))
                        return false;
                }
                // Start and end move together, so the window length is kept, including any year
                // wrap.
                dayMonth_Season_Start = dayMonth_Season_Start.AddYears(iDirAdd);
                dayMonth_Season_End = dayMonth_Season_End.AddYears(iDirAdd);
            }
            // Only the stay end is checked against this season instance. For example, with season
            // 26/06–02/01, a stay of 2023-12-20 to 2023-12-27 fits 2023-06-26..2024-01-02 and
            // returns true.
            if ((seasonEndDayIsIncluded == true))
            {
                if ((testStay_End <= dayMonth_Season_End))
                    return true;
            }
            else
            {
                if ((testStay_End < dayMonth_Season_End))
                    return true;
            }
            return false;
        }
/// <summary>
/// Return the total number of weeks of the current date year
/// </summary>
/// <returns></returns>
        public static int GetNumberOfWeeksOfTheYear()
        {
            return GetNumberOfWeeksOfTheYear(System.DateTime.Today);
        }
/// <summary>
/// Return the total number of weeks of the year from a specific date reference
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
        public static int GetNumberOfWeeksOfTheYear(System.DateTime reference)
        {
            // The last days of a year can belong to week 1 of the next year, so the method steps
            // back until that is no longer so. For 2019, 12-31 and 12-30 are week 1, and 12-29
            // gives 52.
            System.DateTime Dt = GetLastDayOfYear(reference);
            int nWeek = GetWeekOfTheYear(Dt);
            while ((nWeek == 1))
            {
                Dt = Dt.AddDays(-1);
                nWeek = GetWeekOfTheYear(Dt);
            }
            return nWeek;
        }
/// <summary>
/// Compose a DateTime value from a pair of values holding a date and a time
/// </summary>
/// <param name="date">Date part</param>
/// <param name="time">Time part</param>
/// <returns>A new datetime</returns>
        public static System.DateTime ComposeDateAndTime(System.DateTime date, System.DateTime time)
        {
            // The result has DateTimeKind.Unspecified whatever the inputs' kinds. Sub-millisecond
            // ticks of time are dropped.
            return new System.DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
        }
        /// <summary>
        /// Return the international holidays for the current year
        /// </summary>
        /// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod()
        {
            return GetHolidaysForPeriod(System.DateTime.Today.Year);
        }
/// <summary>
/// Return the international holidays for a given year
/// </summary>
/// <param name="year"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(int year)
        {
            // Rebuilt only when the requested year differs from the cached one.
            if ((year != DateTimeSupport._Last_GetHolidaysForPeriod_Year))
            {
                DateTimeSupport._Last_GetHolidaysForPeriod_Year = year;
                DateTimeSupport._Last_GetHolidaysForPeriod = new System.DateTime[12];
                // Each label comment in this block follows the entry it names. Index 9 has no
                // label.
                DateTimeSupport._Last_GetHolidaysForPeriod[0] = new System.DateTime(year, 1, 1);
                // Año nuevo (New year)
                DateTimeSupport._Last_GetHolidaysForPeriod[1] = new System.DateTime(year, 1, 6);
                // Reyes Magos (King of the wise men holidays day)
                DateTimeSupport._Last_GetHolidaysForPeriod[2] = new System.DateTime(year, 4, 25);
                // Día de Portugal
                DateTimeSupport._Last_GetHolidaysForPeriod[3] = new System.DateTime(year, 5, 1);
                // Labour day (1st of May)
                DateTimeSupport._Last_GetHolidaysForPeriod[4] = new System.DateTime(year, 6, 2);
                // Corpus Christi
                DateTimeSupport._Last_GetHolidaysForPeriod[5] = new System.DateTime(year, 8, 15);
                // Assunçao (Assumption)
                DateTimeSupport._Last_GetHolidaysForPeriod[6] = new System.DateTime(year, 11, 1);
                // Todolos os Santos / todas las almas (All saints / All souls day)
                DateTimeSupport._Last_GetHolidaysForPeriod[7] = new System.DateTime(year, 12, 8);
                // Immaculate
                DateTimeSupport._Last_GetHolidaysForPeriod[8] = new System.DateTime(year, 12, 25);
                // Christmas
                DateTimeSupport._Last_GetHolidaysForPeriod[9] = new System.DateTime(year, 12, 26);
                // Easter falls on a different date each year, so it is computed rather than fixed.
                // Index 11 depends on index 10 being set first.
                DateTimeSupport._Last_GetHolidaysForPeriod[10] = DateTimeSupport.GetEasterDay(year);
                // Easter sunday
                DateTimeSupport._Last_GetHolidaysForPeriod[11] = DateTimeSupport._Last_GetHolidaysForPeriod[10].AddDays(1);
                // Easter Monday
            }
            // Returns a copy, so a caller changing its array cannot alter the shared cache.
            System.DateTime[] res = new System.DateTime[12];
            for (int i = 0, l = res.Length; i < l; i++)
                res[i] = DateTimeSupport._Last_GetHolidaysForPeriod[i];
            return res;
        }
/// <summary>
/// Return the international holidays for a given year
/// </summary>
/// <param name="year"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(int year, bool isSundayHoliday)
        {
            if (isSundayHoliday == false)
                return GetHolidaysForPeriod(year);
            else
                return GetHolidaysForPeriod(year, isSundayHoliday, false);
        }
/// <summary>
/// Return the international holidays for a given year
/// </summary>
/// <param name="year"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(int year, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            // With neither weekend flag set, the cached fixed list is returned unchanged.
            // Otherwise the method scans the whole calendar year day by day.
            if ((isSundayHoliday == false) && ((isSaturdayHoliday == false)))
                return GetHolidaysForPeriod(year);
            else
                return GetHolidaysForPeriod(new System.DateTime(year, 1, 1), new System.DateTime(year + 1, 1, 1).AddDays(-1), isSundayHoliday, isSaturdayHoliday);
        }
/// <summary>
/// Return the international holidays in a given range
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd)
        {
            return GetHolidaysForPeriod(dateStart, dateEnd, false);
        }
/// <summary>
/// Return the international holidays and all sundays in a given range
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday)
        {
            return GetHolidaysForPeriod(dateStart, dateEnd, isSundayHoliday, false);
        }
/// <summary>
/// Return the international holidays and all sundays/saturdays in a given range
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static System.DateTime[] GetHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            // Result is ascending, and each day appears at most once, even when a Sunday is also a
            // fixed holiday.
            int iYear = dateStart.Year;
            System.DateTime[] dtHolidayAux = GetHolidaysForPeriod(iYear);
            System.Collections.ArrayList collHolidaies = new System.Collections.ArrayList();
            for (int w = 0; w < dtHolidayAux.Length; w++)
                collHolidaies.Add(dtHolidayAux[w]);
            DateTime cDt = dateStart;
            System.Collections.ArrayList collResulDateTime = new System.Collections.ArrayList();
            // A dateEnd earlier than dateStart yields an empty array.
            while (cDt <= dateEnd)
            {
                bool bItsHoliday = false;
                // Reloads the list when the scan crosses into a new year, so ranges spanning
                // several years use each year's Easter.
                if (cDt.Year != iYear)
                {
                    iYear = cDt.Year;
                    dtHolidayAux = GetHolidaysForPeriod(iYear);
                    collHolidaies.Clear();
                    for (int w = 0; w < dtHolidayAux.Length; w++)
                        collHolidaies.Add(dtHolidayAux[w]);
                }
                if ((isSundayHoliday == true))
                {
                    if ((cDt.DayOfWeek == DayOfWeek.Sunday))
                    {
                        collResulDateTime.Add(cDt);
                        bItsHoliday = true;
                    }
                }
                // Saturday is checked only when the day was not already added as a Sunday, which
                // keeps entries unique.
                if (bItsHoliday == false && isSaturdayHoliday != false && (cDt.DayOfWeek == DayOfWeek.Saturday))
                {
                    collResulDateTime.Add(cDt);
                    bItsHoliday = true;
                }
                // Contains compares full DateTime values, time included. A dateStart with a time
                // of day therefore never matches the midnight holiday entries.
                if ((bItsHoliday == false && collHolidaies.Contains(cDt)))
                {
                    collResulDateTime.Add(cDt);
                    bItsHoliday = true;
                }
                cDt = cDt.AddDays(1);
            }
            System.DateTime[] dtHolidays = new System.DateTime[collResulDateTime.Count];
            for (int w = 0; w < collResulDateTime.Count; w++)
                dtHolidays[w] = ((System.DateTime)(collResulDateTime[w]));
            return dtHolidays;
        }
/// <summary>
/// Return the Easter day for the current year
/// </summary>
/// <returns></returns>
        public static DateTime GetEasterDay()
        {
            return GetEasterDay(System.DateTime.Today.Year);
        }
/// <summary>
/// Return the Easter day for the given year
/// </summary>
/// <param name="year"></param>
/// <returns></returns>
        public static DateTime GetEasterDay(int year)
        {
            int i;
            int j;
            int g = year % 19;
            int C = year / 100;
            int H = year % 100;
            int P = C / 4;
            int L = C % 4;
            int S = (C + 8) / 25;
            int T = (C - S + 1) / 3;
            int F = (19 * g + C - P - T + 15) % 30;
            int N = H / 4;
            int Q = H % 4;
            int J = (32 + 2 * L + 2 * N - F - Q) % 7;
            int K = (g + 11 * F + 22 * J) / 451;
            i = (F + J - 7 * K + 114) % 31 + 1;
            j = (F + J - 7 * K + 114) / 31;
            return new System.DateTime(year, j, i);
        }
/// <summary>
/// Return the boolean (TRUE or FALSE) if the given date is a national holiday
/// </summary>
/// <param name="dateTest"></param>
/// <returns></returns>
        public static bool IsHoliday(System.DateTime dateTest)
        {
            return IsHoliday(dateTest, false);
        }
/// <summary>
/// Return the boolean (TRUE or FALSE) if the given date is a national holiday
/// </summary>
/// <param name="dateTest"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static bool IsHoliday(System.DateTime dateTest, bool isSundayHoliday)
        {
            return IsHoliday(dateTest, isSundayHoliday, false);
        }
/// <summary>
/// Return the boolean (TRUE or FALSE) if the given date is a national holiday
/// </summary>
/// <param name="dateTest"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static bool IsHoliday(System.DateTime dateTest, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            bool bRes = false;
            // S => DU     DL    DT    DC    DJ    DV    SD
            // S => 27     28    29    30    31     1     2     => DL
            // S =>  3      4     5     6     7     8     9     => DL
            // S => 10     11    12    13    14    15    16     => DL
            if ((isSundayHoliday == true))
                bRes = (dateTest.DayOfWeek == System.DayOfWeek.Sunday);
            if (!bRes && isSaturdayHoliday != false)
                bRes = (dateTest.DayOfWeek == System.DayOfWeek.Saturday);
            if (bRes == false)
            {
                System.DateTime[] aHolidays = GetHolidaysForPeriod(dateTest.Year);
                for (int i = 0, l = aHolidays.Length; i < l; i++)
                {
                    if ((dateTest.Date == aHolidays[i].Date))
                    {
                        bRes = true;
                        break;
                    }
                }
            }
            return bRes;
        }
        /// <summary>
        /// Return the international holidays number in a given range
        /// </summary>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public static int GetNumberOfHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd)
        {
            return GetNumberOfHolidaysForPeriod(dateStart, dateEnd, false);
        }
/// <summary>
/// Return the international holidays number and all sundays in a given range
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static int GetNumberOfHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday)
        {
            return GetNumberOfHolidaysForPeriod(dateStart, dateEnd, isSundayHoliday, false);
        }
/// <summary>
/// Return the international holidays number and all sundays in a given range
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <param name="isSundayHoliday">Indicate if sunday should be considered as holiday too</param>
/// <param name="isSaturdayHoliday">Indicate if Saturday should be considered as holiday too</param>
/// <returns></returns>
        public static int GetNumberOfHolidaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            int iYear = dateStart.Year;
            int iDays = 0;
            System.DateTime[] dtHolidayAux = GetHolidaysForPeriod(iYear);
            // Every year's array has the same 12 entries, so iH stays valid after a reload.
            int iH = dtHolidayAux.Length;
            System.DateTime cDt = dateStart;
            while (cDt <= dateEnd)
            {
                if (cDt.Year != iYear)
                {
                    iYear = cDt.Year;
                    dtHolidayAux = GetHolidaysForPeriod(iYear);
                }
                // continue skips the fixed-list check, so a day is counted at most once.
                if ((isSundayHoliday == true))
                {
                    if ((cDt.DayOfWeek == System.DayOfWeek.Sunday))
                    {
                        iDays = iDays + 1;
                        cDt = cDt.AddDays(1);
                        continue;
                    }
                }
                if ((isSaturdayHoliday == true))
                {
                    if ((cDt.DayOfWeek == System.DayOfWeek.Saturday))
                    {
                        iDays = iDays + 1;
                        cDt = cDt.AddDays(1);
                        continue;
                    }
                }
                // Compares by Date, so a time of day on dateStart does not prevent matches here.
                for (int i = 0; i < iH; i++)
                {
                    if ((cDt.Date == dtHolidayAux[i].Date))
                    {
                        iDays = iDays + 1;
                        break;
                    }
                }
                cDt = cDt.AddDays(1);
            }
            return iDays;
        }
/// <summary>
/// Return the number of working days from a start and end date assuming Sundays are working days.
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <returns></returns>
        public static int GetNumberOfWorkingDaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd)
        {
            return GetNumberOfWorkingDaysForPeriod(dateStart, dateEnd, false);
        }
/// <summary>
/// Return the number of working days from a start and end date assuming a flag for sundays are working days.
/// </summary>
/// <param name="dateStart"></param>
/// <param name="dateEnd"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static int GetNumberOfWorkingDaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday)
        {
            return GetNumberOfWorkingDaysForPeriod(dateStart, dateEnd, isSundayHoliday, false);
        }
        /// <summary>
        /// Return the number of working days from a start and end date assuming a flag for sundays and saturdays are working days.
        /// </summary>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <param name="isSundayHoliday"></param>
        /// <param name="isSaturdayHoliday"></param>
        /// <returns></returns>
        public static int GetNumberOfWorkingDaysForPeriod(System.DateTime dateStart, System.DateTime dateEnd, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            int iHolidaies = GetNumberOfHolidaysForPeriod(dateStart, dateEnd, isSundayHoliday, isSaturdayHoliday);
            // Inclusive of both ends. For example, 2024-01-01 (Mon) to 2024-01-07 with Sundays as
            // holidays gives 7 days minus 3 holidays (01-01, 01-06, and Sunday 01-07) = 4. When
            // dateEnd precedes dateStart, the holiday count is 0 and the result is zero or
            // negative.
            int iTotalDays = ((dateEnd - dateStart).Days + 1);
            return iTotalDays - iHolidaies;
        }
       /// <summary>
/// Return the previous working day in a reference not considering sundays as holidays.
/// </summary>
/// <param name="dateReference"></param>
/// <returns></returns>
        public static System.DateTime GetPreviousWorkingDay(System.DateTime dateReference)
        {
            System.DateTime dt = dateReference;
            dt = GetPreviousWorkingDay(dt, false);
            return dt;
        }
/// <summary>
/// Return the previous working day in a reference considering sundays as holidays or not.
/// </summary>
/// <param name="dateReference"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static System.DateTime GetPreviousWorkingDay(System.DateTime dateReference, bool isSundayHoliday)
        {
            System.DateTime dt = dateReference;
            dt = GetPreviousWorkingDay(dt, isSundayHoliday, false);
            return dt;
        }
/// <summary>
/// Return the previous working day in a reference considering sundays and saturdays as holidays or not.
/// </summary>
/// <param name="dateReference"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static System.DateTime GetPreviousWorkingDay(System.DateTime dateReference, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            // Always at least one day before the reference, even when the reference is itself a
            // working day.
            System.DateTime dt = dateReference.AddDays(-1);
            while ((DateTimeSupport.IsHoliday(dt, isSundayHoliday, isSaturdayHoliday) == true))
            {
                dt = dt.AddDays(-1);
            }
            return dt;
        }
/// <summary>
/// Return the next working day in a reference not considering sundays as holidays.
/// </summary>
/// <param name="dateReference"></param>
/// <returns></returns>
        public static System.DateTime GetNextWorkingDay(System.DateTime dateReference)
        {
            System.DateTime dt = dateReference;
            dt = GetNextWorkingDay(dt, false);
            return dt;
        }
/// <summary>
/// Return the next working day in a reference considering sundays as holidays or not.
/// </summary>
/// <param name="dateReference"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static System.DateTime GetNextWorkingDay(System.DateTime dateReference, bool isSundayHoliday)
        {
            System.DateTime dt = dateReference;
            dt = GetNextWorkingDay(dateReference, isSundayHoliday, false);
            return dt;
        }
/// <summary>
/// Return the next working day in a reference considering sundays and saturdays as holidays or not.
/// </summary>
/// <param name="dateReference"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static System.DateTime GetNextWorkingDay(System.DateTime dateReference, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            // Always at least one day after the reference, even when the reference is itself a
            // working day.
            System.DateTime dt = dateReference.AddDays(1);
            while ((DateTimeSupport.IsHoliday(dt, isSundayHoliday, isSaturdayHoliday) == true))
            {
                dt = dt.AddDays(1);
            }
            return dt;
        }
        /// <summary>
        /// Add a number of working days to a date, according to a given reference
        /// </summary>
        /// <param name="dateReference"></param>
        /// <param name="nDays"></param>
        /// <returns></returns>
        public static System.DateTime AddWorkingDays(System.DateTime dateReference, int nDays)
        {
            return AddWorkingDays(dateReference, nDays, false);
        }
/// <summary>
/// Add a number of working days to a date, according to a given reference
/// </summary>
/// <param name="dateReference"></param>
/// <param name="nDays"></param>
/// <param name="isSundayHoliday"></param>
/// <returns></returns>
        public static System.DateTime AddWorkingDays(System.DateTime dateReference, int nDays, bool isSundayHoliday)
        {
            return AddWorkingDays(dateReference, nDays, isSundayHoliday, false);
        }
/// <summary>
/// Add a number of working days to a date, according to a given reference
/// </summary>
/// <param name="dateReference"></param>
/// <param name="nDays"></param>
/// <param name="isSundayHoliday"></param>
/// <param name="isSaturdayHoliday"></param>
/// <returns></returns>
        public static System.DateTime AddWorkingDays(System.DateTime dateReference, int nDays, bool isSundayHoliday, bool isSaturdayHoliday)
        {
            System.DateTime dt = dateReference;
            // nDays of 0 takes the else branch with zero iterations and returns the reference
            // unchanged, even if it is a holiday. For example, Friday 2024-01-05 plus 1, with both
            // weekend flags set, gives Monday 2024-01-08.
            if ((nDays > 0))
            {
                for (int i = 0; i < nDays; i++)
                    dt = DateTimeSupport.GetNextWorkingDay(dt, isSundayHoliday, isSaturdayHoliday);
            }
            else
            {
                nDays = -nDays;
                for (int i = 0; i < nDays; i++)
                    dt = DateTimeSupport.GetPreviousWorkingDay(dt, isSundayHoliday, isSaturdayHoliday);
            }
            return dt;
        }
        /// <summary>
        /// Convert a DateTime span into a string format that holds the days, hours, minutes and seconds
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string TimeSpanToString(System.TimeSpan value)
        {
            // Uses components, not totals. 90 minutes gives "1h 30m", and milliseconds are
            // dropped. Negative spans give negative parts such as "-1d -2h".
            int iDays = value.Days;
            int iHours = value.Hours;
            int iMin = value.Minutes;
            int iSec = value.Seconds;
            string sRes = "";
            if (iDays != 0)
                sRes = (sRes 
                            + (iDays + "d "));
            if (iHours != 0)
                sRes = (sRes 
                            + (iHours + "h "));
            if (iMin != 0)
                sRes = (sRes 
                            + (iMin + "m "));
            if (iSec != 0)
                sRes = (sRes 
                            + (iSec + "s "));
            // A span of zero, or one under a second, gives an empty string.
            if (sRes != "")
                sRes = sRes.Trim();
            return sRes;
        }
/// <summary>
/// Return the converted value into a timespan.
/// </summary>
/// <param name="value"></param>
/// <returns></returns>
        public static System.TimeSpan ParseTimeSpan(string value)
        {
            TimeSpan tRes = new TimeSpan();
            // Any failure surfaces as a plain System.Exception carrying the input text.
            if (DateTimeSupport.TryParseTimeSpan(value, out tRes) == true)
                return tRes;
            else
                throw new System.Exception(("Error while parsing TimeSpan on " + value));
        }
/// <summary>
/// Return if the given text is correctly formatted. The return argument is the converted value into a timespan.
/// In case of error in the out value the value will be empty.
/// </summary>
/// <param name="value"></param>
/// <param name="t"></param>
/// <returns></returns>
        public static bool TryParseTimeSpan(string value, out System.TimeSpan t)
        {
            // On failure t stays zero.
            t = new TimeSpan(0L);
            // The anchor's value does not matter because it is subtracted at the end. Totals that
            // push the anchor outside the DateTime range throw, and that is caught below as false.
            System.DateTime dtAux = new System.DateTime(2000, 1, 1, 0, 0, 0);
            System.DateTime dt = dtAux;
            try
            {
                // Tokens are separated by single spaces. An empty input, or a double or leading
                // space, creates an empty token whose Substring(0, -1) throws, and the method
                // returns false. A null value also ends in false.
                string[] aValues = value.Split(' ');
                for (int i = 0; i < aValues.Length; i++)
                {
                    string str = "";
                    int nValue = 0;
                    // The last character is the unit and the rest is a signed integer. For
                    // example, "1d 2h 30m" gives 1.02:30:00, and "-2h" subtracts. This accepts
                    // TimeSpanToString's output.
                    if (aValues[i].Length >= 2)
                    {
                        str = aValues[i].Substring((aValues[i].Length - 1), 1);
                    }
                    // A token whose numeric part does not parse, including any one-character
                    // token, is skipped rather than rejected.
                    if (int.TryParse(aValues[i].Substring(0, (aValues[i].Length - 1)), out nValue) == true)
                    {
                        // Units are case-insensitive, so "M" means minutes just like "m".
                        switch (str.ToLower())
                        {
                            case "d":
                            // "g" is accepted as a day unit alongside "d".
                            case "g":
                                dt = dt.AddDays(nValue);
                                break;
                            case "h":
                                dt = dt.AddHours(nValue);
                                break;
                            case "m":
                                dt = dt.AddMinutes(nValue);
                                break;
                            case "s":
                                dt = dt.AddSeconds(nValue);
                                break;
                            // An unknown unit with a valid number rejects the whole input.
                            default:
                                return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            t = (dt - dtAux);
            return true;
        }
/// <summary>
/// Return the week and year of the current date formatted as "Www/yyyy"
/// </summary>
/// <returns></returns>
/// <remarks></remarks>
        public static string WeekYearToString()
        {
            return WeekYearToString(System.DateTime.Today);
        }
/// <summary>
/// Return the week and year of a given date formatted as "Www/yyyy"
/// </summary>
/// <param name="reference"></param>
/// <returns></returns>
/// <remarks></remarks>
        public static string WeekYearToString(System.DateTime reference)
        {
            int nYear = 0;
            int nWeek = DateTimeSupport.GetWeekOfTheYear(reference, out nYear);
            // Uses the week's year, not the calendar year. 2021-01-01 gives "W53/2020", and
            // PadLeft makes week 5 "W05".
            return ("W" + (nWeek.ToString().PadLeft(2, '0') + ("/" + nYear)));
        }
/// <summary>
/// Parse a week number + year and return its respective DateTime equivalent.
/// </summary>
/// <param name="value"></param>
/// <returns></returns>
/// <remarks></remarks>
        public static System.DateTime ParseWeekYear(string value)
        {
            return ParseWeekYear(value, System.DayOfWeek.Monday);
        }
/// <summary>
/// Parse a week number + year and return its respective DateTime equivalent using the given first week day.
/// </summary>
/// <param name="value"></param>
/// <param name="firstDayOfWeek"></param>
/// <returns></returns>
/// <remarks></remarks>
        public static System.DateTime ParseWeekYear(string value, System.DayOfWeek firstDayOfWeek)
        {
            DateTime dt = new System.DateTime();
            // Any failure surfaces as a plain System.Exception carrying the input text.
            if (DateTimeSupport.TryParseWeekYear(value, firstDayOfWeek, out dt) == true)
                return dt;
            else
                throw new System.Exception(("Error while parsing WeekYear on " + value));
        }
/// <summary>
/// Try to parse a week number + year, assuming Monday as the first week day.
/// </summary>
/// <param name="value"></param>
/// <param name="d"></param>
/// <returns></returns>
/// <remarks></remarks>
        public static bool TryParseWeekYear(string value, out System.DateTime d)
        {
            return DateTimeSupport.TryParseWeekYear(value, System.DayOfWeek.Monday, out d);
        }
/// <summary>
/// Try to parse a week number + year (i.e. "W05/2020") using the given first week day.
/// </summary>
/// <param name="value"></param>
/// <param name="firstDayOfWeek"></param>
/// <param name="d"></param>
/// <returns></returns>
/// <remarks></remarks>
        public static bool TryParseWeekYear(string value, System.DayOfWeek firstDayOfWeek, out System.DateTime d)
        {
            d = System.DateTime.MinValue;
            // A null value throws here, before the try block.
            if (!value.Contains("/"))
                return false;
            // Spaces are removed first, so "W05 / 2020" parses like "W05/2020".
            value = value.Replace(" ", "");
            string[] aValues = value.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (aValues.Length != 2)
                return false;
            try
            {
                int nWeek = 0;
                // The "W" prefix is optional and case-insensitive. A bare "W" is rejected.
                if (aValues[0].ToUpper().StartsWith("W"))
                {
                    if (aValues[0].Length > 1)
                        aValues[0] = aValues[0].Substring(1);
                    else
                        return false;
                }
                if (int.TryParse(aValues[0], out nWeek) == false)
                    return false;
                if (nWeek <= 0)
                    return false;
                int nYear = 0;
                if (int.TryParse(aValues[1], out nYear) == false)
                    return false;
                if (nYear <= 0)
                    return false;
                // "W05/2020" gives Monday 2020-01-27. Weeks past the year's last week are not
                // rejected and land in the next year.
                d = DateTimeSupport.GetFirstDayOfWeek(firstDayOfWeek, nWeek, nYear);
                return true;
            }
            catch
            {
                // A year above 9999 throws in the DateTime constructor and ends here as false.
                return false;
            }
        }
    }
}
