// Stand-in for Syncfusion's SfTextInputLayout (not served): shows its Hint as a label above the input view it wraps.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, None }

    public enum ViewPosition { Inside }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        readonly Label hint = new Label();
        readonly StackLayout stack;
        View inputView;

        public SfTextInputLayout()
        {
            stack = new StackLayout { Spacing = 0, Children = { hint } };
            Content = stack;
        }

        public View InputView
        {
            get => inputView;
            set
            {
                if (inputView != null) stack.Children.Remove(inputView);
                inputView = value;
                if (value != null) stack.Children.Add(value);
            }
        }

        public string Hint { get => hint.Text; set => hint.Text = value; }
        public bool ShowHint { get => hint.IsVisible; set => hint.IsVisible = value; }
        /// <summary>
        /// This and the settings below are only stored and change nothing shown, unlike Syncfusion,
        /// where they style the container, hint and password toggle.
        /// </summary>
        public ContainerType ContainerType { get; set; }
        public bool IsHintAlwaysFloated { get; set; }
        public bool EnableHintAnimation { get; set; }
        public bool EnablePasswordVisibilityToggle { get; set; }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public Color ErrorColor { get; set; }
        public double OutlineCornerRadius { get; set; }
        public ViewPosition LeadingViewPosition { get; set; }
    }
}
