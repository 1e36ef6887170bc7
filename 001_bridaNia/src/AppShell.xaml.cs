/*
 * Shell subclass whose constructor loads its markup-defined layout through InitializeComponent.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using bridaNia.Views;

namespace bridaNia
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
