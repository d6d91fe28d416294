using System;
using System.Linq;

namespace Ixviro.Core
{
    /// <summary>
    /// Simplifies common use date operations, aimed at extraction and formatting
    /// </summary>
    public class DateUtils
    {
        public enum Month
        {
            January = 1,
            February = 2,
            March = 3,
            April = 4,
            May = 5,
            June = 6,
            July = 7,
            August = 8,
            September = 9,
            October = 10,
            November = 11,
            December = 12
        }

        /// <summary>
        /// Smallest valid value
        /// </summary>
        public static DateTime MinValue
        {
            // The lower bound is fixed at the start of 2000, not DateTime.MinValue.
            get { return new DateTime(2000, 1, 1, 0, 0, 0); }
        }
        /// <summary>
        /// Largest valid value
        /// </summary>
        public static DateTime MaxValue
        {
            // The upper bound stops at whole seconds, one second short of the end of 9999.
            get { return new DateTime(9999, 12, 31, 23, 59, 59); }
        }

        #region Hours

        /// <summary>
        /// Gets the first available hour from the specified date.
        /// Date is not changed, only time is.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetStartOfHour(DateTime date)
        {
            // Minutes and seconds are set to zero and milliseconds are dropped; the Kind of the
            // input is not kept, so the result is Unspecified.
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
        }
        /// <summary>
        /// Gets the first available hour from today
        /// </summary>
        public static DateTime GetStartOfCurrentHour()
        {
            return DateUtils.GetStartOfHour(DateTime.Now);
        }

        /// <summary>
        /// Gets the last available hour from the specified date.
        /// Date is not changed, only time is.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetEndOfHour(DateTime date)
        {
            // The end is 59:59 with no fractions, so a time such as 10:59:59.5 falls after
            // GetEndOfHour for that hour.
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 59, 59);
        }
        /// <summary>
        /// Gets the last available hour from today
        /// </summary>
        public static DateTime GetEndOfCurrentHour()
        {
            return DateUtils.GetEndOfHour(DateTime.Now);
        }

        #endregion

        #region Days

        /// <summary>
        /// Gets the first available day from the specified date.
        /// Date is not changed, only time is.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetStartOfDay(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }
        /// <summary>
        /// Gets the first available day from today
        /// </summary>
        public static DateTime GetStartOfCurrentDay()
        {
            return DateUtils.GetStartOfDay(DateTime.Now);
        }

        /// <summary>
        /// Gets the last available day from the specified date.
        /// Date is not changed, only time is.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetEndOfDay(DateTime date)
        {
            // Like the hour end, this stops at 23:59:59 whole, so comparisons with "less than or
            // equal" miss the last fraction of a second.
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }
        /// <summary>
        /// Gets the last available day from today
        /// </summary>
        public static DateTime GetEndOfCurrentDay()
        {
            return DateUtils.GetEndOfDay(DateTime.Now);
        }

        #endregion

        #region Weeks

        /// <summary>
        /// Gets the first day of the week of the specified date, at midnight.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetStartOfWeek(DateTime date)
        {
            // The week starts on Sunday, since DayOfWeek counts Sunday as 0; for Wednesday 10th, 3
            // days are subtracted giving Sunday 7th.
            DateTime firstday = date.Subtract(TimeSpan.FromDays((int)date.DayOfWeek));
            return new DateTime(firstday.Year, firstday.Month, firstday.Day, 0, 0, 0);
        }
        /// <summary>
        /// Gets the first available week from today
        /// </summary>
        public static DateTime GetStartOfCurrentWeek()
        {
            return DateUtils.GetStartOfWeek(DateTime.Now);
        }

        public static DateTime GetEndOfWeek(DateTime date)
        {
            // Adding 6 days to the Sunday start gives the Saturday end; the month or year can
            // change, for example Sunday 28 December to Saturday 3 January.
            DateTime lastday = DateUtils.GetStartOfWeek(date).AddDays(6);
            return new DateTime(lastday.Year, lastday.Month, lastday.Day, 23, 59, 59);
        }
        /// <summary>
        /// Gets the last available week from today
        /// </summary>
        public static DateTime GetEndOfCurrentWeek()
        {
            return DateUtils.GetEndOfWeek(DateTime.Now);
        }

        #endregion

        #region Months

        public static DateTime GetStartOfMonth(Month month, int year)
        {
            // The month enum starts at 1 so its value matches DateTime months; a value outside 1
            // to 12 throws.
            return new DateTime(year, (int)month, 1, 0, 0, 0);
        }
        public static DateTime GetStartOfCurrentMonth()
        {
            // DateTime.Now is read twice, so a call at the moment a year ends can mix the month of
            // one year with the year of the next.
            return DateUtils.GetStartOfMonth((Month)DateTime.Now.Month, DateTime.Now.Year);
        }

        public static DateTime GetEndOfMonth(Month month, int year)
        {
            // DaysInMonth handles leap years, giving 29 February in 2024 and 28 February in 2023.
            return new DateTime(year, (int)month, DateTime.DaysInMonth(year, (int)month), 23, 59, 59);
        }
        public static DateTime GetEndOfCurrentMonth()
        {
            return DateUtils.GetEndOfMonth((Month)DateTime.Now.Month, DateTime.Now.Year);
        }

        #endregion

        #region Years

        public static DateTime GetStartOfYear(int year)
        {
            return new DateTime(year, 1, 1, 0, 0, 0);
        }
        public static DateTime GetStartOfCurrentYear()
        {
            return DateUtils.GetStartOfYear(DateTime.Now.Year);
        }

        public static DateTime GetEndOfYear(int year)
        {
            // December always has 31 days, so this is 31 December at 23:59:59.
            return new DateTime(year, 12, DateTime.DaysInMonth(year, 12), 23, 59, 59);
        }
        public static DateTime GetEndOfCurrentYear()
        {
            return DateUtils.GetEndOfYear(DateTime.Now.Year);
        }

        #endregion
    }
}
