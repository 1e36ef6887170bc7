// Stand-in for Telerik's RadListPicker (not served): a Xamarin.Forms Picker listing ItemsSource by DisplayMemberPath, with Placeholder as its title.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadListPicker : Picker
    {
        string displayMemberPath;

        public string Placeholder { get => Title; set => Title = value; }
        public string DisplayMemberPath { get => displayMemberPath; set { displayMemberPath = value; ItemDisplayBinding = new Binding(value); } }
        /// <summary>
        /// BorderThickness through SelectorSettings are only stored; the Picker shows each item as
        /// its DisplayMemberPath text alone.
        /// </summary>
        public Thickness BorderThickness { get; set; }
        public double ItemLength { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate SelectedItemTemplate { get; set; }
        public ControlTemplate PlaceholderTemplate { get; set; }
        public ControlTemplate DisplayTemplate { get; set; }
        public PickerPopupSelectorSettings SelectorSettings { get; set; }
    }

    public class PickerPopupSelectorSettings
    {
        public ControlTemplate HeaderTemplate { get; set; }
    }
}
