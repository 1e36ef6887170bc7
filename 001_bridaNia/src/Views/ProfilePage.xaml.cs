/*
 * Loads the profile page's XAML, then fills its gender picker with two fixed choices.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        List<Gender> _genders = new List<Gender>();
        public ProfilePage()
        {

            InitializeComponent();

            _genders.Add(new Gender { GenderName = "Male" });
            _genders.Add(new Gender { GenderName = "Female" });

            // This must follow InitializeComponent, which creates GenderPicker; assigning it
            // earlier would hit a null reference.
            GenderPicker.ItemsSource = _genders;

        }
    }
}
