// Stand-in for XamarinCountryPicker's CountryUtils (not served): the countries from .NET's RegionInfo, dialling codes from libphonenumber.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhoneNumbers;
using XamarinCountryPicker.Models;

namespace XamarinCountryPicker.Utils
{
    public static class CountryUtils
    {
        static List<RegionInfo> countries;

        /// <summary>Every country libphonenumber dials that .NET names, by English name.</summary>
        public static List<RegionInfo> GetCountriesByIso3166()
        {
            if (countries == null)
            {
                var found = new List<RegionInfo>();
                foreach (var code in PhoneNumberUtil.GetInstance().GetSupportedRegions())
                {
                    try
                    {
                        found.Add(new RegionInfo(code));
                    }
                    catch (ArgumentException)
                    {
                        // .NET has no region for a few codes libphonenumber dials (AC, TA, EH); they are left out.
                    }
                }
                countries = found.OrderBy(r => r.EnglishName, StringComparer.InvariantCultureIgnoreCase).ToList();
            }
            return countries;
        }

        /// <summary>The country with this English name, or null.</summary>
        public static CountryModel GetCountryModelByName(string name)
        {
            var region = GetCountriesByIso3166().FirstOrDefault(r => string.Equals(r.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (region == null)
                return null;
            var iso = region.TwoLetterISORegionName.ToUpperInvariant();
            return new CountryModel
            {
                CountryName = region.EnglishName,
                CountryCode = PhoneNumberUtil.GetInstance().GetCountryCodeForRegion(iso).ToString(),
                FlagUrl = char.ConvertFromUtf32(0x1F1E6 + iso[0] - 'A') + char.ConvertFromUtf32(0x1F1E6 + iso[1] - 'A'),
            };
        }
    }
}
