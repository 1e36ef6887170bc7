/*
 * Creates this view and loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    public partial class Component_UserDetails_Android : ContentView
    {
        public Component_UserDetails_Android()
        {
            // Named child elements stay unset until this call returns.
            InitializeComponent();
        }
    }
}
