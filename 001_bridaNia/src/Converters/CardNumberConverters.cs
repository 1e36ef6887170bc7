/*
 * Maps a card number string to one of seven values set on the converter. It tests the number's
 * leading digits against brand ranges in a fixed order, and the first range that matches wins. The
 * two subclasses only fix the value type, to an image or a color.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridaNia.Converters
{
    /// <summary>
    /// The card brand read from the number's prefix, as the card page and its display view show it.
    /// </summary>
    public abstract class CardNumberConverter<T> : IValueConverter
    {
        public T Amex { get; set; }
        public T Dinners { get; set; }
        public T Discover { get; set; }
        public T JCB { get; set; }
        public T MasterCard { get; set; }
        public T Visa { get; set; }
        public T NotRecognized { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Spaces are dropped, so "5105 1051 0510 5100" is tested as 5105105105105100, whose
            // first two digits, 51, give MasterCard.
            var number = (value as string ?? "").Replace(" ", "");
            // Prefix gives -1 when the number has fewer digits than asked for, and -1 lies in none
            // of the ranges below.
            int Prefix(int digits) => number.Length >= digits ? int.Parse(number.Substring(0, digits)) : -1;
            // Empty input, any non-digit, or more than 19 digits (too long for a long) gives
            // NotRecognized before any prefix is read.
            if (number.Length == 0 || !long.TryParse(number, out _)) return NotRecognized;
            if (number.StartsWith("4")) return Visa;
            // Visa is tested first, so any number starting with 4 is Visa; 2221 to 2720 is reached
            // only through Prefix(4), because no two-digit range covers it.
            if (Prefix(2) == 34 || Prefix(2) == 37) return Amex;
            if ((Prefix(2) >= 51 && Prefix(2) <= 55) || (Prefix(4) >= 2221 && Prefix(4) <= 2720)) return MasterCard;
            if (Prefix(4) >= 3528 && Prefix(4) <= 3589) return JCB;
            if ((Prefix(3) >= 300 && Prefix(3) <= 305) || Prefix(2) == 36 || Prefix(2) == 38) return Dinners;
            if (Prefix(4) == 6011 || Prefix(2) == 65 || (Prefix(3) >= 644 && Prefix(3) <= 649)) return Discover;
            return NotRecognized;
        }

        /// <summary>
        /// Binding is one-way only: converting a brand back to a number throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class CardNumberToImageConverter : CardNumberConverter<ImageSource> { }

    public class CardNumberToColorConverter : CardNumberConverter<Color> { }
}
