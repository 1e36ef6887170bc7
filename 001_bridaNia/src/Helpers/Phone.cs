/*
 * Turns on iOS safe-area insets for a page when the device model matches certain iPhone
 * identifiers.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bridaNia.Helpers
{
    public static class Phone
    {
        public static class Extensions
        {
            public static void SetIPhoneSafeArea(ContentPage page)
            {
                string model = DeviceInfo.Model;

                // The match ignores case: "iPhone11,8" passes the first test, while "iPhone10,1"
                // passes neither.
                if (model.ToLower().Contains("iphone11") || model.ToLower() == "iphone10,3")
                {
                    page.On<iOS>().SetUseSafeArea(true);
                }
            }
        }
    }
}
