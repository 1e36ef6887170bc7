/*
 * Checks the wording RelativeDateTimeConverter gives for times relative to now, in the invariant
 * culture.
 */
using System.Globalization;
using bridaNia.Converters;
using Xunit;

namespace bridaNia.Tests
{
    // The wording the documents and appointments lists show for a date.
    public class ConverterTests
    {
        static string Relative(DateTimeOffset when) =>
            (string)new RelativeDateTimeConverter().Convert(when, typeof(string), null, CultureInfo.InvariantCulture);

        [Fact]
        public void RelativeDatesReadAsTheListsShowThem()
        {
            var now = DateTimeOffset.Now;
            // A null value converts to an empty string.
            Assert.Equal("", new RelativeDateTimeConverter().Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            // Ninety seconds ago reads as one minute, and seventy-five minutes ago reads as an
            // hour.
            Assert.Equal("ONE MINUTE AGO", Relative(now.AddSeconds(-90)));
            Assert.Equal("10 MINUTES AGO", Relative(now.AddMinutes(-10)));
            Assert.Equal("AN HOUR AGO", Relative(now.AddMinutes(-75)));
            Assert.Equal("3 HOURS AGO", Relative(now.AddHours(-3)));
            // Thirty hours ago falls on the previous day, so the wording ends with a time that the
            // test doesn't fix.
            Assert.StartsWith("YESTERDAY AT ", Relative(now.AddHours(-30)));
            Assert.Equal("5 DAYS AGO", Relative(now.AddDays(-5)));
            // A time in the future reads as "SOMETIME AGO".
            Assert.Equal("SOMETIME AGO", Relative(now.AddMinutes(10)));
        }
    }
}
