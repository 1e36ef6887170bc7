// Stand-in for XamarinCountryPicker's CountryModel (not served): one country with its dialling code and flag.
namespace XamarinCountryPicker.Models
{
    public class CountryModel
    {
        /// <summary>English name, as RegionInfo.EnglishName.</summary>
        public string CountryName { get; set; }

        /// <summary>International dialling code without "+", e.g. "44".</summary>
        public string CountryCode { get; set; }

        /// <summary>The flag, as the emoji made from the ISO code (the app binds it as an image source).</summary>
        public string FlagUrl { get; set; }
    }
}
