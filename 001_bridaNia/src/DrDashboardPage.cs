/*
 * Builds, in code, the list cell for one consultation row, without XAML. LoadDataTemplate creates
 * an 80-unit-high ViewCell whose single Grid has no row or column definitions. Every child
 * therefore sits in the same cell, overlapping, and fixed margins and alignment options place
 * them. A circular patient avatar goes on the left, the patient's name and stated reason sit
 * beside it, and invoice, payment and amount details are right-aligned. Each bound label reads a
 * path from the cell's BindingContext. The method ends by giving the cell its own name scope, so
 * the avatar container can be looked up by name.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bridaNia
{
    public partial class DrDashboardPage : ContentPage
    {
        private sealed partial class ConsultationCellTemplate
        {
            /// <summary>
            /// Returns the finished ViewCell typed as object; each call builds a new set of views,
            /// so no controls are shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell
                {
                    StyleId = "none",
                    Height = 80.0
                };

                // The root Grid has a near-white background and the same 80-unit height as the
                // cell, so the background fills the whole row.
                var grid = new Grid
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(0.9882352948188782, 0.9882352948188782, 0.9882352948188782, 1.0),
                    HeightRequest = 80.0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The avatar box is 54 by 54, with an 8-unit left and 6-unit right margin, so it
                // ends at x = 8 + 54 + 6 = 68; the divider and the patient text below are placed
                // from that figure.
                var avatarFrame = new Grid
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(8.0, 12.0, 6.0, 13.0),
                    HeightRequest = 54.0,
                    WidthRequest = 54.0
                };

                // A fixed placeholder image sits under the bound avatar; it was added first, so
                // the later child draws over it.
                var image = new Image
                {
                    Source = ImageSource.FromFile("imgCircleDark.png"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                avatarFrame.Children.Add(image);

                // The Padding of 1 insets the bound circle image by one unit on each side, so the
                // placeholder stays visible at the edge. The container is registered by this
                // StyleId value in the name scope at the end.
                var gridAvatarUpdated = new Grid
                {
                    StyleId = "gridAvatarUpdated",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = true,
                    Padding = new Thickness(1.0)
                };

                var circleImage = new CircleImage
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill
                };
                // The path Patient.Avatar is resolved against the row's BindingContext; if Patient
                // is null, the binding gives no source and only the placeholder shows.
                circleImage.SetBinding(Image.SourceProperty, "Patient.Avatar");
                gridAvatarUpdated.Children.Add(circleImage);
                avatarFrame.Children.Add(gridAvatarUpdated);
                grid.Children.Add(avatarFrame);

                // A faint 1-unit vertical line at left margin 68, exactly where the avatar box
                // ends, separates the avatar from the text. Its visibility comes from the Silver
                // Color at 0.1 opacity, not from its transparent background.
                var verticalDivider = new BoxView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 1.0,
                    Margin = new Thickness(68.0, 2.0, 0.0, 2.0),
                    BackgroundColor = Color.Transparent,
                    Color = Color.Silver,
                    Opacity = 0.1
                };
                grid.Children.Add(verticalDivider);

                // This stack is pushed to the right edge by EndAndExpand and overlaps the patient
                // stack in the same grid cell. Long names or reasons can therefore run under it,
                // because no column keeps them apart.
                var invoiceStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0.0, 6.0, 6.0, 0.0),
                    Spacing = 0.0
                };

                var invoiceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0,
                    TextColor = Color.Black,
                    Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                invoiceLabel.SetBinding(Label.TextProperty, "InvoiceID");
                invoiceStack.Children.Add(invoiceLabel);

                var paymentStatusLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0,
                    TextColor = Color.Black
                };
                paymentStatusLabel.SetBinding(Label.TextProperty, "PaymentStatusText");
                invoiceStack.Children.Add(paymentStatusLabel);

                // The amount is laid out horizontally as the fixed text "ZAR ", then the bound
                // Amount, then the fixed text ".00", with no spacing between the three labels.
                var amountStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 0.0
                };

                var currencyLabel = new Label
                {
                    Text = "ZAR ",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0,
                    TextColor = Color.Green
                };
                amountStack.Children.Add(currencyLabel);

                var amountLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0,
                    TextColor = Color.Green
                };
                // Amount is bound with no StringFormat, so the value's default string form appears
                // between the two fixed labels.
                amountLabel.SetBinding(Label.TextProperty, "Amount");
                amountStack.Children.Add(amountLabel);

                var centsLabel = new Label
                {
                    Text = ".00",
                    HorizontalOptions = LayoutOptions.End,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0,
                    TextColor = Color.Green
                };
                amountStack.Children.Add(centsLabel);
                invoiceStack.Children.Add(amountStack);

                var completedLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontFamily = "RobotoMedium",
                    TextColor = Color.DimGray,
                    FontSize = 14.0
                };
                // DtUtcCompleted is also bound without a format, so its default string form is
                // shown as is.
                completedLabel.SetBinding(Label.TextProperty, "DtUtcCompleted");
                invoiceStack.Children.Add(completedLabel);
                grid.Children.Add(invoiceStack);

                // The left margin of 75 starts the patient text 7 units past the divider at 68.
                // The 12-unit top margin roughly lines it up with the avatar's top margin.
                var patientStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(75.0, 12.0, 0.0, 0.0),
                    Spacing = 0.0
                };

                var nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0.0
                };

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontFamily = "RobotoCondensedBold",
                    FontSize = 18.0,
                    TextColor = Color.Black,
                    Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Patient.Name");
                nameStack.Children.Add(nameLabel);

                // The 2-unit left padding gives the visual gap between name and surname, since
                // nameStack has Spacing 0 and the two labels are otherwise flush.
                var surnameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontFamily = "RobotoCondensedBold",
                    FontSize = 18.0,
                    TextColor = Color.Black,
                    Padding = new Thickness(2.0, 0.0, 0.0, 0.0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                surnameLabel.SetBinding(Label.TextProperty, "Patient.Surname");
                nameStack.Children.Add(surnameLabel);
                patientStack.Children.Add(nameStack);

                var reasonLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = "RobotoMedium",
                    FontSize = 14.0
                };
                reasonLabel.SetBinding(Label.TextProperty, "StatedReason");
                // The text color comes from the NphPrimary resource at run time, not from a fixed
                // value, so the label follows any change to that resource.
                reasonLabel.SetDynamicResource(Label.TextColorProperty, "NphPrimary");
                patientStack.Children.Add(reasonLabel);
                grid.Children.Add(patientStack);

                // A 2-unit-high faint line aligned to the bottom of the grid acts as the row
                // separator across the full width.
                var bottomDivider = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 2.0,
                    Color = Color.Silver,
                    BackgroundColor = Color.Transparent,
                    Opacity = 0.1
                };
                grid.Children.Add(bottomDivider);

                viewCell.View = grid;

                // Giving the cell its own NameScope keeps the registered name local to this cell
                // instance. This lets every row register "gridAvatarUpdated" without the names
                // clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                ((INameScope)nameScope).RegisterName("gridAvatarUpdated", gridAvatarUpdated);

                return viewCell;
            }
        }
    }
}
