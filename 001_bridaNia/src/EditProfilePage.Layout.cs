/*
 * Builds the profile-editing screen in code: a RelativeLayout layers a header band, a card with a
 * scrolling form, an avatar row with profile buttons, a name banner and a busy overlay, and wires
 * the inputs' and buttons' events to the page's handlers.
 */
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
namespace bridaNia
{
    public partial class EditProfilePage : ContentPage
    {
        #region VARIABLES

        private Grid gridProfileDetails;
        private ScrollView ScrollViewDetails;
        private Label Label_PrimaryHeading;
        private Label Label_SecondaryHeading;
        private Entry entryRegistrationName;
        private Entry entryRegistrationSurname;
        private DatePicker dobPicker;
        private Picker genderPicker;
        private Entry entryRegistrationEmail;
        private Button Button_SaveChanges;
        private Grid GridAvatar;
        private Button Button_SwitchProfile;
        private Button Button_AddProfile;
        private Button Button_CancelAddProfile;
        private Label lblName;
        /// <summary>
        /// Added to the root layout last so it draws above the other children; it spans the whole
        /// parent and starts with IsBusy false.
        /// </summary>
        private SfBusyIndicator busyindicator;

        #endregion

        private void InitializeComponent()
        {
            var focusedColor = Color.FromRgb(2, 105, 163);
            var primaryColor = (Color)Application.Current.Resources["NphPrimary"];
            var secondaryColor = (Color)Application.Current.Resources["NphSecondary"];

            BackgroundColor = Color.FromRgb(237, 234, 234);
            Title = "";

            // Typed as Layout<View> so Children.Add keeps the constraints each view already has.
            Layout<View> rootLayout = new RelativeLayout();

            // Header background
            var headerBackground = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = secondaryColor,
                Color = secondaryColor,
                Opacity = 1d
            };
            RelativeLayout.SetXConstraint(headerBackground, Constraint.RelativeToParent(parent => parent.X));
            RelativeLayout.SetYConstraint(headerBackground, Constraint.RelativeToParent(parent => parent.Y));
            RelativeLayout.SetWidthConstraint(headerBackground, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(headerBackground, Constraint.RelativeToParent(parent => parent.Height * 0.3));
            rootLayout.Children.Add(headerBackground);

            // Profile card
            var card = new SfBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 117, 10, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(245, 245, 245),
                CornerRadius = new Thickness(6),
                BorderWidth = 0.5,
                BorderColor = Color.Silver,
                HasShadow = true,
                ShadowColor = Color.Silver
            };

            var cardStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Spacing = 0
            };

            cardStack.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Silver,
                Color = Color.Silver,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 0.1
            });
            cardStack.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Silver,
                Color = Color.Silver,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 0.3
            });

            gridProfileDetails = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 18, 0, 0)
            };

            ScrollViewDetails = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var detailsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 1)
            };

            // Headings
            var headingStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Spacing = 0,
                Scale = 1d
            };

            Label_PrimaryHeading = new Label
            {
                Text = "YOUR PRIMARY PROFILE",
                FontFamily = "RobotoCondensedBold",
                FontSize = 18,
                TextColor = primaryColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(10, 8, 10, 0)
            };
            headingStack.Children.Add(Label_PrimaryHeading);

            Label_SecondaryHeading = new Label
            {
                Text = "Add additional family profiles for minors.  Test results and status will be sent to your device and grouped under your profile.",
                FontFamily = "RobotoMedium",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(20, 8, 20, 0),
                Opacity = 0.6
            };
            headingStack.Children.Add(Label_SecondaryHeading);
            detailsStack.Children.Add(headingStack);

            detailsStack.Children.Add(new Image
            {
                Source = "tricornerCircle1S2.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 1d,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 10, 0, 10)
            });

            // Name
            var nameLayout = new SfTextInputLayout
            {
                Hint = "Name",
                ContainerType = ContainerType.Filled,
                IsHintAlwaysFloated = true,
                FocusedColor = focusedColor,
                OutlineCornerRadius = 4,
                UnfocusedColor = Color.Black,
                ErrorColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0),
                Scale = 1d
            };
            entryRegistrationName = new Entry
            {
                Text = "",
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Black,
                Keyboard = Keyboard.Text,
                PlaceholderColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            entryRegistrationName.TextChanged += On_EntryName_TextChanged;
            nameLayout.InputView = entryRegistrationName;
            detailsStack.Children.Add(nameLayout);

            // Surname
            var surnameLayout = new SfTextInputLayout
            {
                Hint = "Surname",
                ContainerType = ContainerType.Filled,
                IsHintAlwaysFloated = true,
                FocusedColor = focusedColor,
                EnablePasswordVisibilityToggle = false,
                OutlineCornerRadius = 4,
                UnfocusedColor = Color.Black,
                ErrorColor = Color.White,
                EnableHintAnimation = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0),
                Scale = 1d,
                TranslationY = -7
            };
            entryRegistrationSurname = new Entry
            {
                Text = "",
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Black,
                Keyboard = Keyboard.Text,
                PlaceholderColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            entryRegistrationSurname.TextChanged += On_EntrySurname_TextChanged;
            surnameLayout.InputView = entryRegistrationSurname;
            detailsStack.Children.Add(surnameLayout);

            // Date of birth and gender
            var dobGenderGrid = new Grid
            {
                Margin = new Thickness(15, 0, 15, 0),
                TranslationY = -15
            };
            dobGenderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            dobGenderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });

            var dobLayout = new SfTextInputLayout
            {
                Hint = "Date of Birth",
                ContainerType = ContainerType.Filled,
                ShowHint = true,
                IsHintAlwaysFloated = true,
                FocusedColor = focusedColor,
                EnablePasswordVisibilityToggle = true,
                OutlineCornerRadius = 4,
                UnfocusedColor = Color.Black,
                ErrorColor = Color.White,
                EnableHintAnimation = true,
                Margin = new Thickness(0, 0, 2, 0),
                Scale = 1d,
                LeadingViewPosition = ViewPosition.Inside
            };
            Grid.SetColumn(dobLayout, 0);
            dobPicker = new DatePicker
            {
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Transparent,
                HeightRequest = 22,
                FontSize = 16,
                Format = "D",
                Margin = new Thickness(0)
            };
            dobPicker.DateSelected += OnDateSelected;
            dobPicker.Focused += DobPicker_OnFocused;
            dobLayout.InputView = dobPicker;
            dobGenderGrid.Children.Add(dobLayout);

            var genderLayout = new SfTextInputLayout
            {
                Hint = "Gender",
                ContainerType = ContainerType.Filled,
                IsHintAlwaysFloated = true,
                FocusedColor = focusedColor,
                EnablePasswordVisibilityToggle = false,
                OutlineCornerRadius = 4,
                UnfocusedColor = Color.Black,
                ErrorColor = Color.White,
                EnableHintAnimation = true,
                Scale = 1d,
                Margin = new Thickness(4, 0, 0, 0),
                LeadingViewPosition = ViewPosition.Inside
            };
            Grid.SetColumn(genderLayout, 1);
            genderPicker = new Picker
            {
                FontFamily = "RobotoCondensedBold",
                FontSize = 16,
                Title = "",
                TitleColor = Color.Silver,
                TextColor = Color.Black,
                HeightRequest = 22
            };
            genderPicker.SelectedIndexChanged += GenderPicker_OnSelectedIndexChanged;
            genderPicker.Focused += GenderPicker_OnFocused;
            genderPicker.ItemsSource = new string[] { "Male", "Female" };
            genderLayout.InputView = genderPicker;
            dobGenderGrid.Children.Add(genderLayout);
            detailsStack.Children.Add(dobGenderGrid);

            // Email
            var emailLayout = new SfTextInputLayout
            {
                Hint = "Email Address",
                ContainerType = ContainerType.Filled,
                IsHintAlwaysFloated = true,
                FocusedColor = focusedColor,
                EnablePasswordVisibilityToggle = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                OutlineCornerRadius = 4,
                UnfocusedColor = Color.Black,
                ErrorColor = Color.White,
                EnableHintAnimation = true,
                Scale = 1d,
                Margin = new Thickness(15, 0, 15, 0),
                TranslationY = -23,
                LeadingViewPosition = ViewPosition.Inside
            };
            entryRegistrationEmail = new Entry
            {
                Text = "",
                FontFamily = "RobotoCondensedBold",
                TextColor = Color.Black,
                Keyboard = Keyboard.Email,
                FontSize = 16,
                PlaceholderColor = Color.Silver
            };
            emailLayout.InputView = entryRegistrationEmail;
            detailsStack.Children.Add(emailLayout);

            // Save
            Button_SaveChanges = new Button
            {
                TextColor = Color.White,
                Text = "SAVE CHANGES",
                FontFamily = "RobotoCondensedBold",
                FontSize = 20,
                BackgroundColor = primaryColor,
                BorderWidth = 0.5,
                BorderColor = Color.Black,
                CornerRadius = 5,
                Margin = new Thickness(15, 4, 15, 40),
                TranslationY = -25
            };
            Button_SaveChanges.Clicked += SaveChanges_Button_OnClicked;
            Button_SaveChanges.IsEnabled = true;
            detailsStack.Children.Add(Button_SaveChanges);

            ScrollViewDetails.Content = detailsStack;
            gridProfileDetails.Children.Add(ScrollViewDetails);
            cardStack.Children.Add(gridProfileDetails);

            cardStack.Children.Add(new BoxView
            {
                HeightRequest = 15,
                BackgroundColor = Color.Transparent,
                Color = Color.Transparent
            });

            card.Content = cardStack;
            rootLayout.Children.Add(card);

            // Avatar and profile buttons
            var avatarGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            RelativeLayout.SetXConstraint(avatarGrid, Constraint.RelativeToParent(parent => parent.X));
            RelativeLayout.SetYConstraint(avatarGrid, Constraint.RelativeToParent(parent => parent.Y + 55));
            RelativeLayout.SetWidthConstraint(avatarGrid, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(avatarGrid, Constraint.Constant(100));

            var avatarFrame = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 100
            };
            avatarFrame.Children.Add(new Image
            {
                Source = "imgWhiteCircle90.png",
                HeightRequest = 100,
                WidthRequest = 100,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            });

            GridAvatar = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            GridAvatar.Children.Add(new AvatarView
            {
                Text = "",
                Size = 98,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BorderColor = Color.Black,
                Source = "defaultavatar.png"
            });
            avatarFrame.Children.Add(GridAvatar);
            avatarGrid.Children.Add(avatarFrame);

            var profileButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 0)
            };

            Button_SwitchProfile = new Button
            {
                Text = "Choose Profile",
                FontSize = 8
            };
            Button_SwitchProfile.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("RobotoCondensed");
            Button_SwitchProfile.HorizontalOptions = LayoutOptions.Start;
            Button_SwitchProfile.BackgroundColor = Color.Transparent;
            Button_SwitchProfile.BorderColor = Color.Black;
            Button_SwitchProfile.BorderWidth = 0;
            Button_SwitchProfile.CornerRadius = 3;
            Button_SwitchProfile.TextColor = Color.DimGray;
            Button_SwitchProfile.Margin = new Thickness(10, 0, 0, 0);
            Button_SwitchProfile.Clicked += Button_SwitchProfile_OnClicked;
            Button_SwitchProfile.IsVisible = true;
            profileButtons.Children.Add(Button_SwitchProfile);

            profileButtons.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Color = Color.Transparent
            });

            Button_AddProfile = new Button
            {
                Text = "Add Profile +",
                FontSize = 8
            };
            Button_AddProfile.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("RobotoCondensed");
            Button_AddProfile.HorizontalOptions = LayoutOptions.End;
            Button_AddProfile.BackgroundColor = Color.Transparent;
            Button_AddProfile.BorderColor = Color.Black;
            Button_AddProfile.BorderWidth = 0;
            Button_AddProfile.CornerRadius = 3;
            Button_AddProfile.TextColor = Color.DimGray;
            Button_AddProfile.Margin = new Thickness(0, 0, 10, 0);
            Button_AddProfile.Clicked += Button_AddNewProfile_OnClicked;
            profileButtons.Children.Add(Button_AddProfile);

            Button_CancelAddProfile = new Button
            {
                Text = "Cancel",
                FontSize = 8
            };
            Button_CancelAddProfile.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("RobotoCondensed");
            Button_CancelAddProfile.HorizontalOptions = LayoutOptions.End;
            Button_CancelAddProfile.BackgroundColor = Color.Transparent;
            Button_CancelAddProfile.BorderColor = Color.Black;
            Button_CancelAddProfile.BorderWidth = 0;
            Button_CancelAddProfile.CornerRadius = 3;
            Button_CancelAddProfile.TextColor = Color.Maroon;
            Button_CancelAddProfile.Margin = new Thickness(0, 0, 10, 0);
            Button_CancelAddProfile.Clicked += Button_CancelAddProfile_OnClicked;
            Button_CancelAddProfile.IsVisible = false;
            profileButtons.Children.Add(Button_CancelAddProfile);

            avatarGrid.Children.Add(profileButtons);
            rootLayout.Children.Add(avatarGrid);

            // Name banner
            var nameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            RelativeLayout.SetWidthConstraint(nameStack, Constraint.RelativeToParent(parent => parent.Width));

            nameStack.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 1,
                Color = Color.White,
                BackgroundColor = Color.White,
                Opacity = 0
            });

            lblName = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = "RobotoCondensedBold",
                FontAttributes = FontAttributes.Bold,
                FontSize = 22,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 5, 0)
            };
            nameStack.Children.Add(lblName);

            nameStack.Children.Add(new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 1,
                Color = Color.White,
                BackgroundColor = Color.White,
                Opacity = 0
            });
            rootLayout.Children.Add(nameStack);

            rootLayout.Children.Add(new Image
            {
                Source = "imgUpdateProfileImage",
                WidthRequest = 79,
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 50, 0, 10),
                Opacity = 0.7,
                TranslationX = 25
            });

            // Busy overlay
            busyindicator = new SfBusyIndicator
            {
                Title = "Processing Registration",
                AnimationType = Syncfusion.SfBusyIndicator.XForms.AnimationTypes.MovieTimer,
                ViewBoxWidth = 150,
                ViewBoxHeight = 150,
                TextColor = Color.White,
                TextSize = 20f,
                Duration = 2f,
                FontFamily = "RobotoBold",
                BackgroundColor = Color.FromRgba(0, 0, 0, 223),
                IsBusy = false
            };
            RelativeLayout.SetXConstraint(busyindicator, Constraint.RelativeToParent(parent => parent.X));
            RelativeLayout.SetYConstraint(busyindicator, Constraint.RelativeToParent(parent => parent.Y));
            RelativeLayout.SetWidthConstraint(busyindicator, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(busyindicator, Constraint.RelativeToParent(parent => parent.Height));
            rootLayout.Children.Add(busyindicator);

            Content = rootLayout;
        }
    }
}
