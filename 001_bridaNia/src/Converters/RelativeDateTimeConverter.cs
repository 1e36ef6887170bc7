/*
 * Formats a DateTimeOffset as an upper-case relative phrase such as "5 HOURS AGO" for a
 * Xamarin.Forms binding. The age is the absolute gap in seconds from the current local time. A
 * chain of thresholds picks the first bucket that fits, and the components of the signed gap
 * supply the number shown. Null gives an empty string, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridaNia.Converters
{
    public class RelativeDateTimeConverter : IValueConverter
    {

        #region Constants        
        /// <summary>
        /// The units are in seconds so they compare directly with delta, and a month counts as 30
        /// days.
        /// </summary>
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;
        #endregion

        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // This cast throws for values that are not DateTimeOffset.
            DateTimeOffset what = (DateTimeOffset)value;
            what = what.ToLocalTime();
            // After ToLocalTime, Ticks counts local clock time, so it can be subtracted from
            // DateTime.Now.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - what.Ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            if (delta < 1 * MINUTE)
            {
                if (ts.Seconds < 0)
                {
                    return "SOMETIME AGO";
                }

                return ts.Seconds == 1 ? "ONE SECOND AGO" : ts.Seconds + " SECONDS AGO";
            }
            // For example, a gap of 90 seconds lands here and gives "ONE MINUTE AGO".
            if (delta < 2 * MINUTE)
            {
                return "ONE MINUTE AGO";
            }
            if (delta < 45 * MINUTE)
            {
                if (ts.Seconds < 0)
                {
                    return "SOMETIME AGO";
                }

                return ts.Minutes + " MINUTES AGO";
            }
            // The upper bound is inclusive, so exactly 90 minutes still gives "AN HOUR AGO".
            if (delta <= 90 * MINUTE)
            {
                return "AN HOUR AGO";
            }
            if (delta < DAY)
            {
                if (ts.Hours < 0)
                {
                    return "SOMETIME AGO";
                }

                return ts.Hours == 1 ? "ONE HOUR AGO" : ts.Hours + " HOURS AGO";
            }
            if (delta < 48 * HOUR)
            {
                return "YESTERDAY AT " + what.ToString("t");
            }
            if (delta < MONTH)
            {
                return ts.Days == 1 ? "ONE DAY AGO" : ts.Days + " DAYS AGO";
            }
            if (delta < 12 * MONTH)
            {
                // For example, 75 days gives floor(2.5) = 2, so the result is "2 MONTHS AGO".
                int months = (int)Math.Floor(ts.Days / 30.0);
                return months > 1 ? months + " MONTHS AGO" : "ONE MONTH AGO";
            }
            {
                // Gaps of 360 to 364 days give 0 here, which still falls to "ONE YEAR AGO".
                int years = (int)Math.Floor(ts.Days / 365.0);
                return years > 1 ? years + " YEARS AGO" : "ONE YEAR AGO";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion       
    }
}
