/*
 * Code-behind for a StackLayout whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardDisplayView : Xamarin.Forms.StackLayout
    {
        public CreditCardDisplayView()
        {
            // Creates the children declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
