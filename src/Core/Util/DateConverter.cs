/*
 * Converts between DateTime and the database's yyyyMMdd and yyyyMMddHHmmss strings, always with
 * the invariant culture so results do not depend on the machine's settings.
 */
namespace SoldeVex.PriveBex.Core.Util
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Dates as the database keeps them: yyyyMMdd (DB8) and yyyyMMddHHmmss (DB14) strings.
    /// </summary>
    public class DateConverter
    {
        public static readonly DateConverter Instance = new DateConverter();

        /// <summary>
        /// Throws FormatException for anything but eight digits forming a valid date, and
        /// ArgumentNullException for null.
        /// </summary>
        public DateTime DateStrDB8ToDatetime(string value)
        {
            return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string DatetimeToDateStrDB8(DateTime value)
        {
            return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string DatetimeToDateStrDB14(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
