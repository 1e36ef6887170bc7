/*
 * Builds the row template for a country list, where each cell shows a flag beside a country name,
 * a plus sign and a code. The flag and text are bound by the property paths FlagUrl, CountryName
 * and CountryCode, so they resolve against whatever item the list sets as the cell's binding
 * context. Every label takes its text colour from GetPrimaryColor, which reads the NphPrimary
 * resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

using bridaNia;
using bridaNia.Controls;
using bridaNia.Models;
using Xamarin.Forms.Xaml.Diagnostics;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
	public partial class Component_UserDetails_Android : ContentView
	{
		private ViewCell CreateCountryCell ()
		{
			var flagImage = new SvgCachedImage
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50d,
				WidthRequest = 50d,
				Margin = new Thickness(10d, 0d, 10d, 0d)
			};
			Grid.SetColumn(flagImage, 0);
			// The path is only resolved when the cell gets a binding context, so a cell used
			// outside a bound list shows no flag.
			flagImage.SetBinding(CachedImage.SourceProperty, "FlagUrl");

			var countryNameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontFamily = "RobotoCondensedBold",
				FontSize = 20d,
				TextColor = GetPrimaryColor(),
				VerticalTextAlignment = TextAlignment.Center
			};
			countryNameLabel.SetBinding(Label.TextProperty, "CountryName");

			var plusLabel = new Label
			{
				Text = "+",
				HorizontalOptions = LayoutOptions.End,
				FontFamily = "RobotoCondensedBold",
				FontSize = 20d,
				TextColor = GetPrimaryColor(),
				VerticalTextAlignment = TextAlignment.Center
			};

			var countryCodeLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				FontFamily = "RobotoCondensedBold",
				FontSize = 20d,
				TextColor = GetPrimaryColor(),
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0d, 0d, 10d, 0d)
			};
			countryCodeLabel.SetBinding(Label.TextProperty, "CountryCode");

			var detailsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0d,
				Margin = new Thickness(10d, 0d, 0d, 0d)
			};
			// Without this, the details layout would default to column 0 and overlap the flag.
			Grid.SetColumn(detailsLayout, 1);
			detailsLayout.Children.Add(countryNameLabel);
			detailsLayout.Children.Add(plusLabel);
			detailsLayout.Children.Add(countryCodeLabel);

			var rowGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Star weights 0.2 and 0.8 split the width 1:4, so a 300-unit row gives 60 units to
			// the flag and 240 to the text.
			rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
			rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
			rowGrid.Children.Add(flagImage);
			rowGrid.Children.Add(detailsLayout);

			var rowFrame = new Frame
			{
				Margin = new Thickness(5d, 5d, 5d, 5d),
				HeightRequest = 60d,
				HasShadow = false,
				BackgroundColor = Color.White,
				BorderColor = Color.FromHex("#F9F9F9"),
				CornerRadius = 3f,
				Padding = new Thickness(0d),
				Content = rowGrid
			};

			return new ViewCell
			{
				StyleId = "none",
				Height = 54d,
				View = rowFrame
			};
		}

		private Color GetPrimaryColor ()
		{
			// The view's own resources win. Otherwise the application-wide entry is used, and the
			// cast expects it to hold a Color.
			if (Resources != null && Resources.TryGetValue("NphPrimary", out var value))
				return (Color)value;
			return (Color)Application.Current.Resources["NphPrimary"];
		}
	}
}
