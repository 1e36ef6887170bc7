/*
 * Runs a three-step password reset on one page: ask the API to email a code, verify the 4-digit
 * code the user types, then submit a new password. Each step hides one grid and shows the next, so
 * only one step's inputs are visible at a time. The Refit client is created in the request step
 * and reused by the later two, so those steps depend on the request having run first. Verification
 * returns a token that is kept in a field and sent with the new password.
 */
using System;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPageAndroid : ContentPage
    {
        private App _app;
        /// <summary>
        /// Assigned in BtnRequestPasswordReset_OnClicked; ValidateCode and
        /// BtnSetNewPassword_OnClicked call through it.
        /// </summary>
        private IRefitApi _api;
        /// <summary>
        /// Holds the token returned by VerifyPasswordResetCode, which is later sent as Code in the
        /// update request.
        /// </summary>
        private string _PasswordResetGUID = "";

        public ResetPasswordPageAndroid(string email)
        {
            InitializeComponent();

            // Prefills the email the caller passed in.
            entryResetEmail.Text = email;
        }

        private void BtnLoginUser_OnClicked(object sender, EventArgs e)
        {
            AttemptLogin();
        }

        private async void AttemptLogin()
        {
            busyindicator.Title = "Processing Login";
            busyindicator.IsBusy = true;
            RestService.For<IRefitApi>(Constants.ApiUrl);
        }

        private async void BtnRequestPasswordReset_OnClicked(object sender, EventArgs e)
        {
            try
            {
                busyindicator.Title = "Requesting Password Reset";
                busyindicator.IsBusy = true;
                _api = RestService.For<IRefitApi>(Constants.ApiUrl);
                // The email is lowercased here and in every later request, so all three calls send
                // the same form.
                await _api.RequestPasswordResetEmail(entryResetEmail.Text.ToLower());
                // The delays keep each busy title on screen for about a second.
                await Task.Delay(1000);
                busyindicator.Title = "Password Reset Confirmed";
                await Task.Delay(1000);
                busyindicator.IsBusy = false;
                gridRequestReset.IsVisible = false;
                gridEnterCode.IsVisible = true;
                LabelCodeEmailPrompt.Text = "Please check your email and supply the 4 digit code sent to " +
                                            entryResetEmail.Text.ToLower();
                maskedCode.Focus();
            }
            catch (Exception ex)
            {
                // Only the indicator is cleared, so the request grid stays visible for a retry.
                busyindicator.IsBusy = false;
            }
        }

        private async void BtnSetNewPassword_OnClicked(object sender, EventArgs e)
        {
            try
            {
                busyindicator.Title = "Updating Password";
                busyindicator.IsBusy = true;
                // Sends the verification token, not the digits the user typed.
                var result = await _api.UpdatePassword(new DtoPasswordChangeRequest
                {
                    Code = _PasswordResetGUID,
                    Pwd = entryNewPassword.Text,
                    Email = entryResetEmail.Text.ToLower()
                });
                if (result)
                {
                    busyindicator.Title = "Your password has been reset";
                    await Task.Delay(2000);
                    busyindicator.IsBusy = false;
                    // The page is closed on both success and failure, but not on an exception.
                    Navigation.PopAsync();
                    return;
                }

                busyindicator.Title = "Your password reset failed, please try again";
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
                Navigation.PopAsync();
            }
            catch (Exception exception)
            {
                busyindicator.Title = "Something went wrong, please try again";
                await Task.Delay(2000);
                busyindicator.IsBusy = false;
            }
        }

        private async void ValidateCode()
        {
            // Runs on every keystroke: "123" returns here and "1234" goes on to verify.
            if (maskedCode.Text.Length != 4) return;

            maskedCode.Unfocus();
            busyindicator.Title = "Verifying";
            busyindicator.IsBusy = true;
            try
            {
                var result = await _api.VerifyPasswordResetCode(new DtoPasswordChangeCodeVerification
                {
                    Code = maskedCode.Text, Email = entryResetEmail.Text.ToLower()
                });
                // A non-empty reply is treated as success and kept as the token.
                if (result != "")
                {
                    _PasswordResetGUID = result;
                    gridEnterCode.IsVisible = false;
                    gridEnterNewPassword.IsVisible = true;
                    busyindicator.IsBusy = false;
                    return;
                }

                busyindicator.Title = "Verification failed. Please try again";
                await Task.Delay(2000);
                // Clearing the text raises TextChanged again, but length 0 fails the check above,
                // so no second request is sent.
                maskedCode.Text = "";
                busyindicator.IsBusy = false;
                maskedCode.Focus();
            }
            catch (Exception exception)
            {
                // The grid is left as it was, so the user can retype the code.
                Logger.Exception(exception, "Error password reset validation");
                busyindicator.IsBusy = false;
            }
        }

        private void MaskedCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // ValidateCode is async void, so this handler returns before verification finishes.
            ValidateCode();
        }
    }
}
