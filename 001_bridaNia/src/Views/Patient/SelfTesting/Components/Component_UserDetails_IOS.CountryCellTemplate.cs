/*
 * Builds one row of a country list: a flag image on the left, then the country name, a fixed "+"
 * and the dialling code on the right. The flag, name and code are bound by path to FlagUrl,
 * CountryName and CountryCode on the row's binding context. Each call returns a new cell tree. The
 * NphPrimary color must be in the application resources before the first call.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
namespace bridaNia.Views.Patient.SelfTesting.Components
{
	public partial class Component_UserDetails_IOS : ContentView
	{
		private sealed partial class CountryCellTemplate
		{
			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell
				{
					StyleId = "none",
					Height = 54.0
				};

				var frame = new Frame
				{
					Margin = new Thickness(5.0, 5.0, 5.0, 5.0),
					HeightRequest = 60.0,
					HasShadow = false,
					BackgroundColor = Color.White,
					BorderColor = new Color(0.97647058963775635, 0.97647058963775635, 0.97647058963775635, 1.0),
					CornerRadius = 3f,
					Padding = new Thickness(0.0)
				};

				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				// Star widths are shared out in proportion, so 0.2 and 0.8 give the flag a fifth
				// of the row. For example, a 300-point row splits into 60 and 240.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

				var flagImage = new SvgCachedImage
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					HeightRequest = 50.0,
					WidthRequest = 50.0,
					Margin = new Thickness(10.0, 0.0, 10.0, 0.0)
				};
				Grid.SetColumn(flagImage, 0);
				// The source binds through the base CachedImage property, which SvgCachedImage
				// inherits.
				flagImage.SetBinding(CachedImage.SourceProperty, "FlagUrl");
				grid.Children.Add(flagImage);

				var stackLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0.0,
					Margin = new Thickness(10.0, 0.0, 0.0, 0.0)
				};
				Grid.SetColumn(stackLayout, 1);

				// StartAndExpand lets the name take the leftover width, which pushes the "+" and
				// code labels to the right edge.
				var nameLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					FontFamily = "RobotoCondensedBold",
					FontSize = 20.0,
					TextColor = (Color)Application.Current.Resources["NphPrimary"],
					VerticalTextAlignment = TextAlignment.Center
				};
				nameLabel.SetBinding(Label.TextProperty, "CountryName");
				stackLayout.Children.Add(nameLabel);

				// The literal "+" sits just before the code label, so a bound code of 44 reads as
				// "+44".
				var plusLabel = new Label
				{
					Text = "+",
					HorizontalOptions = LayoutOptions.End,
					FontFamily = "RobotoCondensedBold",
					FontSize = 20.0,
					TextColor = (Color)Application.Current.Resources["NphPrimary"],
					VerticalTextAlignment = TextAlignment.Center
				};
				stackLayout.Children.Add(plusLabel);

				var codeLabel = new Label
				{
					HorizontalOptions = LayoutOptions.End,
					FontFamily = "RobotoCondensedBold",
					FontSize = 20.0,
					TextColor = (Color)Application.Current.Resources["NphPrimary"],
					VerticalTextAlignment = TextAlignment.Center,
					Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
				};
				codeLabel.SetBinding(Label.TextProperty, "CountryCode");
				stackLayout.Children.Add(codeLabel);

				grid.Children.Add(stackLayout);
				// The views nest as cell, then frame, then grid. The cell is returned typed as
				// object.
				frame.Content = grid;
				viewCell.View = frame;
				return viewCell;
			}
		}
	}
}
