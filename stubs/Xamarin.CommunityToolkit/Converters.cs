// Stand-in for Xamarin.CommunityToolkit's TextCaseConverter and DateTimeOffsetConverter (not served).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public enum TextCaseType { Upper }

    /// <summary>Shows the bound text in the case Type names.</summary>
    public class TextCaseConverter : IValueConverter
    {
        public TextCaseType Type { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>Turns a DateTimeOffset into its DateTime, and back.</summary>
    public class DateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTimeOffset d ? d.DateTime : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime d ? new DateTimeOffset(d) : value;
        }
    }
}
