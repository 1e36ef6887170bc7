// Stand-in for Telerik's StyleManager (not served): the attached InheritedStyleClass the app's numeric input template sets; it only holds the value.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common
{
    public static class StyleManager
    {
        public static readonly BindableProperty InheritedStyleClassProperty = BindableProperty.CreateAttached("InheritedStyleClass", typeof(IList<string>), typeof(StyleManager), null);

        public static IList<string> GetInheritedStyleClass(BindableObject view) => (IList<string>)view.GetValue(InheritedStyleClassProperty);
        public static void SetInheritedStyleClass(BindableObject view, IList<string> value) => view.SetValue(InheritedStyleClassProperty, value);
    }
}
