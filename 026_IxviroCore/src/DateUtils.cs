/*
 * Computes calendar boundaries, the first and last second of an hour, day, week, month or year,
 * for a given DateTime or for the local current time. Each bound is built with a fresh DateTime
 * constructor from selected components, so its Kind is Unspecified. End bounds carry second 59
 * with zero milliseconds. Weeks run from Sunday to Saturday. The nested Month enum names the month
 * numbers 1 to 12 that the DateTime constructor expects.
 */
namespace Ixviro.Core {
    using System;
    
    public class DateUtils {
        
        /// <summary>
        /// Built anew on each read as a fixed lower bound well above DateTime.MinValue.
        /// </summary>
        public static DateTime MinValue {
            get {
                return new DateTime(2000, 1, 1, 0, 0, 0, 0);
            }
        }
        
        /// <summary>
        /// Has zero milliseconds, so it lies just under DateTime.MaxValue, which ends in fractional
        /// seconds.
        /// </summary>
        public static DateTime MaxValue {
            get {
                return new DateTime(9999, 12, 31, 23, 59, 59, 0);
            }
        }

        public static DateTime GetStartOfHour(DateTime date) {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
        }

        public static DateTime GetStartOfCurrentHour() {
            return DateUtils.GetStartOfHour(DateTime.Now);
        }

        /// <summary>
        /// Ends at second 59 with zero milliseconds, so an instant half a second later within the
        /// same hour compares greater than this bound.
        /// </summary>
        public static DateTime GetEndOfHour(DateTime date) {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 59, 59);
        }

        public static DateTime GetEndOfCurrentHour() {
            return DateUtils.GetEndOfHour(DateTime.Now);
        }

        public static DateTime GetStartOfDay(DateTime date) {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }

        public static DateTime GetStartOfCurrentDay() {
            return GetStartOfDay(DateTime.Now);
        }

        public static DateTime GetEndOfDay(DateTime date) {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        public static DateTime GetEndOfCurrentDay() {
            return GetEndOfDay(DateTime.Now);
        }

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so subtracting it lands on the same or preceding Sunday. A
        /// Wednesday (3) goes back three days, and a Sunday stays put. Whole-day subtraction keeps
        /// the time of day, which the constructor then clears.
        /// </summary>
        public static DateTime GetStartOfWeek(DateTime date) {
            DateTime startOfWeek = (date.Subtract(TimeSpan.FromDays(((int)(date.DayOfWeek)))));
            return new DateTime(startOfWeek.Year, startOfWeek.Month, startOfWeek.Day, 0, 0, 0);
        }

        public static DateTime GetStartOfCurrentWeek() {
            return DateUtils.GetStartOfWeek(DateTime.Now);
        }

        public static DateTime GetEndOfWeek(DateTime date) {
            // Saturday is six days after the Sunday start, even when that crosses into the next
            // month or year.
            DateTime endOfWeek = DateUtils.GetStartOfWeek(date).AddDays(6);
            return new DateTime(endOfWeek.Year, endOfWeek.Month, endOfWeek.Day, 23, 59, 59);
        }

        public static DateTime GetEndOfCurrentWeek() {
            return DateUtils.GetEndOfWeek(DateTime.Now);
        }

        public static DateTime GetStartOfMonth(DateUtils.Month month, int year) {
            // The DateTime constructor throws ArgumentOutOfRangeException for a Month value cast
            // from outside 1 to 12 or for a year outside 1 to 9999.
            return new DateTime(year, ((int)(month)), 1, 0, 0, 0);
        }

        public static DateTime GetStartOfCurrentMonth() {
            return DateUtils.GetStartOfMonth(((DateUtils.Month)(System.DateTime.Now.Month)), DateTime.Now.Year);
        }

        public static DateTime GetEndOfMonth(DateUtils.Month month, int year) {
            // DaysInMonth gives 28 or 29 for February depending on the leap year, and 30 or 31 for
            // other months.
            return new DateTime(year, ((int)(month)), DateTime.DaysInMonth(year, ((int)(month))), 23, 59, 59);
        }

        public static DateTime GetEndOfCurrentMonth() {
            return DateUtils.GetEndOfMonth(((DateUtils.Month)(System.DateTime.Now.Month)), DateTime.Now.Year);
        }

        public static DateTime GetStartOfYear(int year) {
            return new DateTime(year, 1, 1, 0, 0, 0);
        }

        public static DateTime GetStartOfCurrentYear() {
            return GetStartOfYear(DateTime.Now.Year);
        }

        public static DateTime GetEndOfYear(int year) {
            return new DateTime(year, 12, DateTime.DaysInMonth(year, 12), 23, 59, 59);
        }

        public static DateTime GetEndOfCurrentYear() {
            return DateUtils.GetEndOfYear(DateTime.Now.Year);
        }
        
        /// <summary>
        /// The values equal DateTime.Month numbers, so casts in either direction need no mapping.
        /// </summary>
        public enum Month {
            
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
            
            December = 12,
        }
    }
}
