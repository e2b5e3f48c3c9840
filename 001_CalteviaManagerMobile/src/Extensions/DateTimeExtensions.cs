/*
 * Builds UTC boundary timestamps (month start, month end, end of week) from the calendar fields of
 * a given DateTime. Year, month and day are copied as they stand, with no time-zone conversion,
 * and every result is stamped DateTimeKind.Utc.
 */
using System;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfMonth(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public static DateTime EndOfMonth(this DateTime dateTime)
        {
            // DaysInMonth picks the last day, so February in a leap year gives day 29; the time is
            // set to 23:59:59 with no fractional seconds.
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month), 23, 59, 59, DateTimeKind.Utc);
        }

        public static DateTime EndOfWeek(this DateTime dateTime)
        {
            // The week ends on Sunday: each weekday adds the days left until the next Sunday, so a
            // Wednesday adds 4 and a Saturday adds 1.
            int addDays = 0;
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Saturday:
                    addDays = 1;
                    break;
                case DayOfWeek.Friday:
                    addDays = 2;
                    break;
                case DayOfWeek.Monday:
                    addDays = 6;
                    break;
                case DayOfWeek.Thursday:
                    addDays = 3;
                    break;
                case DayOfWeek.Tuesday:
                    addDays = 5;
                    break;
                case DayOfWeek.Wednesday:
                    addDays = 4;
                    break;
                case DayOfWeek.Sunday:
                    // A Sunday is already the last day, so addDays stays 0 and the same date is
                    // returned at 23:59:59 UTC.
                    DateTime sundayDate = dateTime.AddDays(addDays);
                    return new DateTime(sundayDate.Year, sundayDate.Month, sundayDate.Day, 23, 59, 59, DateTimeKind.Utc);
                default:
                    throw new InvalidOperationException();
            }
            DateTime date = dateTime.AddDays(addDays);
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, DateTimeKind.Utc); ;
        }
    }
}
