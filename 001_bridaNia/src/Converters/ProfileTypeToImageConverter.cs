/*
 * Turns a profile type into an image file name for a Xamarin.Forms binding. Secondary gives the
 * sub-profile image, and every other input gives the primary image, including null or a value that
 * is not a ProfileType. ConvertBack returns Primary whatever it is given.
 */
using Acr.UserDialogs;
using bridaNia.Api.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridaNia.Converters
{
    public class ProfileTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string defailtImageName = "imgPrimaryProfile.png";

            if (value == null)
            {
                return defailtImageName;
            }

            try
            {
                // The unboxing cast throws for anything that is not a ProfileType, and the catch
                // below turns that into the primary image name.
                var result = (ProfileType)value;
                if (result == ProfileType.Secondary)
                {
                    defailtImageName = "imgSubProfile.png";
                }

                return defailtImageName;               
            }
            catch (Exception e)
            {
                return defailtImageName;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ProfileType.Primary;
        }
    }
}
