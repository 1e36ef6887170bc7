/*
 * Builds the registration page's whole control tree in code rather than XAML, and keeps the
 * controls as fields so they can be wired to event handlers and shown, hidden or read later. The
 * page stacks three full-size layers: the scrolling form, a dimmed date-of-birth picker overlay,
 * and a busy indicator that starts idle.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using bridaNia.Models;
using Newtonsoft.Json;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.Pickers;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using DateChangedEventArgs = Syncfusion.XForms.Pickers.DateChangedEventArgs;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace bridaNia.Views
{
    public partial class RegistrationPageAndroid : ContentPage
    {
        private Grid gridRegister;
        private Entry entryRegistrationName;
        private Entry entryRegistrationSurname;
        private Label dobHint;
        private BoxView dobLine;
        private Picker genderPicker;
        private Entry entryRegistrationEmail;
        private Entry entryRegistrationPassword;
        private StackLayout slValidation;
        private Label lblValidation;
        /// <summary>
        /// Starts visible, while frameTcsAccepted starts hidden; both terms buttons raise
        /// btnTerms_Clicked.
        /// </summary>
        private Frame frameTcs;
        private Frame frameTcsAccepted;
        private SfDatePicker dobPicker;
        private SfBusyIndicator busyindicator;

        /// <summary>
        /// The overlay's visibility is bound to dobPicker.IsOpen, so it appears only while the
        /// picker is open. Children added later sit on top, so the busy indicator covers
        /// everything.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundImageSource = "imgBackground.png";
            BackgroundColor = Color.White;

            var primaryColor = (Color)Application.Current.Resources["RalnonoPrimary"];
            var secondaryColor = (Color)Application.Current.Resources["RalnonoSecondary"];

            //header
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Spacing = 0,
                Scale = 1
            };
            headerLayout.Children.Add(new Label
            {
                Text = "NEW ACCOUNT REGISTRATION",
                FontFamily = "RobotoCondensedBold",
                FontSize = 18,
                TextColor = primaryColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(10, 0, 10, 0)
            });
            headerLayout.Children.Add(new Label
            {
                Text = "Provide the following particulars",
                FontFamily = "RobotoMedium",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(10, 5, 10, 0)
            });

            var headerImage = new Image
            {
                Source = "tricornerCircle1S2.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 1,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 20, 0, 20)
            };

            //name and surname
            entryRegistrationName = CreateRegistrationEntry("Name");
            entryRegistrationSurname = CreateRegistrationEntry("Surname");

            //dob and gender
            var dobGenderGrid = new Grid
            {
                Margin = new Thickness(35, 0, 35, 0),
                HeightRequest = 48,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) }
                }
            };

            dobHint = new Label
            {
                IsEnabled = true,
                Text = "Date of Birth",
                FontSize = 16,
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Silver,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(5, 0, 0, 12)
            };
            Grid.SetColumn(dobHint, 0);
            dobGenderGrid.Children.Add(dobHint);

            dobLine = new BoxView
            {
                Color = Color.DarkGray,
                BackgroundColor = Color.DarkGray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 0, 0, 8)
            };
            Grid.SetColumn(dobLine, 0);
            dobGenderGrid.Children.Add(dobLine);

            genderPicker = new Picker
            {
                FontFamily = "RobotoCondensedBold",
                FontSize = 16,
                Title = "Gender",
                TitleColor = Color.Silver,
                TextColor = Color.Black,
                HeightRequest = 22
            };
            Grid.SetColumn(genderPicker, 1);
            genderPicker.SelectedIndexChanged += GenderPicker_OnSelectedIndexChanged;
            genderPicker.Focused += GenderPicker_OnFocused;
            genderPicker.Items.Add("Male");
            genderPicker.Items.Add("Female");
            dobGenderGrid.Children.Add(genderPicker);

            //email and password
            entryRegistrationEmail = CreateRegistrationEntry("Email Address");
            entryRegistrationPassword = CreateRegistrationEntry("Password");
            entryRegistrationPassword.IsPassword = true;

            //validation messages
            slValidation = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Margin = new Thickness(0, 8, 0, 0)
            };
            slValidation.Children.Add(new Image
            {
                Source = "iconExclamationError2.png",
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 2, 0)
            });
            lblValidation = new Label
            {
                FontFamily = "RobotoMedium",
                Text = "",
                TextColor = Color.Red,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            slValidation.Children.Add(lblValidation);

            //terms and conditions
            var termsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Scale = 1
            };
            termsLayout.Children.Add(new Label
            {
                Text = "PLEASE READ AND ACCEPT THE",
                FontFamily = "RobotoMedium",
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End
            });
            var termsButton = new Button
            {
                HeightRequest = 40,
                Text = " -  TERMS AND CONDITIONS  - ",
                BorderWidth = 0,
                CornerRadius = 10,
                FontFamily = "RobotoCondensedBold",
                FontSize = 14,
                BackgroundColor = Color.FromRgba(0, 0, 0, 16),
                BorderColor = Color.Gray,
                TextColor = primaryColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 6, 0, 0),
                Padding = new Thickness(6, 0, 6, 0)
            };
            termsButton.Clicked += btnTerms_Clicked;
            termsLayout.Children.Add(termsButton);

            frameTcs = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(50, 20, 50, 0),
                HasShadow = false,
                Padding = new Thickness(2),
                Content = termsLayout
            };

            var termsAcceptedLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Scale = 1,
                Margin = new Thickness(0, 4, 0, 0)
            };
            termsAcceptedLayout.Children.Add(new Label
            {
                Text = "YOU HAVE ACCEPTED THE",
                FontFamily = "RobotoMedium",
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                TranslationY = 10
            });
            var termsAcceptedButton = new Button
            {
                HeightRequest = 40,
                Text = " -  TERMS AND CONDITIONS  - ",
                BorderWidth = 0,
                CornerRadius = 10,
                FontFamily = "RobotoCondensedBold",
                FontSize = 14,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                TextColor = primaryColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 6, 0, 0),
                TranslationY = -4
            };
            termsAcceptedButton.Clicked += btnTerms_Clicked;
            termsAcceptedLayout.Children.Add(termsAcceptedButton);

            frameTcsAccepted = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                CornerRadius = 5,
                Margin = new Thickness(50, 20, 50, 0),
                HasShadow = false,
                IsVisible = false,
                Padding = new Thickness(2),
                Content = termsAcceptedLayout
            };

            //register
            var registerButton = new Button
            {
                TextColor = Color.White,
                Text = " REGISTER ACCOUNT ",
                FontFamily = "RobotoCondensedBold",
                FontSize = 20,
                BackgroundColor = primaryColor,
                BorderWidth = 0.5,
                BorderColor = Color.Black,
                CornerRadius = 5,
                Margin = new Thickness(45, 30, 45, 0),
                IsEnabled = true
            };
            registerButton.Clicked += RegisterButton_OnClicked;

            var registrationLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = new Thickness(0, 90, 0, 15)
            };
            registrationLayout.Children.Add(headerLayout);
            registrationLayout.Children.Add(headerImage);
            registrationLayout.Children.Add(entryRegistrationName);
            registrationLayout.Children.Add(entryRegistrationSurname);
            registrationLayout.Children.Add(dobGenderGrid);
            registrationLayout.Children.Add(entryRegistrationEmail);
            registrationLayout.Children.Add(entryRegistrationPassword);
            registrationLayout.Children.Add(slValidation);
            registrationLayout.Children.Add(frameTcs);
            registrationLayout.Children.Add(frameTcsAccepted);
            registrationLayout.Children.Add(registerButton);
            registrationLayout.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                Color = Color.Transparent,
                HeightRequest = 400
            });

            gridRegister = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 65, 0, 0)
            };
            gridRegister.Children.Add(registrationLayout);

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "LandingiMedLogoRalnonoBlue.png",
                WidthRequest = 120,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 35, 0, 0)
            });
            contentGrid.Children.Add(gridRegister);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = contentGrid
            };

            //date of birth picker
            dobPicker = new SfDatePicker
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeaderText = "Select your Date of Birth",
                BorderColor = Color.FromRgba(0, 0, 0, 16),
                MinimumDate = new DateTime(1910, 1, 1),
                MaximumDate = new DateTime(2021, 12, 31),
                Format = DateFormat.M_d_yyyy,
                HeaderFontFamily = "RobotoBold",
                HeaderFontSize = 16,
                HeaderBackgroundColor = primaryColor,
                UnselectedItemFontSize = 18,
                UnselectedItemFontFamily = "RobotoMedium",
                UnselectedItemTextColor = secondaryColor,
                SelectedItemFontSize = 24,
                SelectedItemFontAttribute = FontAttributes.Bold,
                SelectedItemFontFamily = "RobotoBold",
                SelectedItemTextColor = primaryColor,
                Margin = new Thickness(0),
                IsVisible = true,
                IsOpen = false,
                ShowFooter = true
            };
            dobPicker.OkButtonClicked += DobPicker_OnOkButtonClicked;
            dobPicker.CancelButtonClicked += DobPicker_OnCancelButtonClicked;
            dobPicker.DateSelected += DobPicker_OnDateSelected;
            dobPicker.Focused += DobPicker_OnFocused;

            var dobPickerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            dobPickerGrid.Children.Add(dobPicker);

            var dobPickerFrame = new Frame
            {
                BorderColor = primaryColor,
                Padding = new Thickness(5),
                Margin = new Thickness(40, 60, 40, 60),
                Content = dobPickerGrid
            };

            var dobPickerOverlay = new Grid
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 160)
            };
            dobPickerOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOpen", source: dobPicker));
            dobPickerOverlay.Children.Add(dobPickerFrame);

            //busy indicator
            busyindicator = new SfBusyIndicator
            {
                Title = "Processing Registration",
                AnimationType = AnimationTypes.MovieTimer,
                ViewBoxWidth = 150,
                ViewBoxHeight = 150,
                TextColor = Color.White,
                TextSize = 20,
                Duration = 2,
                FontFamily = "RobotoBold",
                BackgroundColor = Color.FromRgba(0, 0, 0, 223),
                IsBusy = false
            };

            var pageLayout = new RelativeLayout();
            pageLayout.Children.Add(scrollView,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            pageLayout.Children.Add(dobPickerOverlay,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            pageLayout.Children.Add(busyindicator,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            Content = pageLayout;
        }

        private static Entry CreateRegistrationEntry(string placeholder)
        {
            return new Entry
            {
                Text = "",
                Placeholder = placeholder,
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Black,
                Keyboard = Keyboard.Text,
                PlaceholderColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                Margin = new Thickness(35, 0, 35, 0)
            };
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true stops the default back handling after the page pop is started,
            // without awaiting it.
            return true;
        }
    }

}
