/*
 * Formats dates as the fixed-width digit strings the tables store, yyyyMMdd and yyyyMMddHHmmss.
 * The invariant culture keeps the digits and calendar independent of the machine's locale. Strings
 * of one width then sort in date order.
 */
using System;
using System.Globalization;

namespace SoldeVex.PriveBex.Core.Util
{
    /// <summary>
    /// Dates as the database keeps them: DB8 yyyyMMdd, DB14 yyyyMMddHHmmss.
    /// </summary>
    public class DateConverter
    {
        private static readonly DateConverter instance = new DateConverter();

        public static DateConverter Instance
        {
            get { return instance; }
        }

        public string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string DatetimeToDateStrDB14(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
