/*
 * Walks a user through a three-stage password reset on one page: requesting an emailed code,
 * entering that code, then choosing a new password. Each stage hides one grid and shows the next.
 * The API client is created when the reset is requested and reused by code verification and the
 * password update. The token returned by verification is kept and sent with the new password, and
 * the lowercased email entry identifies the account at every call.
 */
using bridaNia.Api;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage {

        private App _app;
        private IRefitApi _api;
        /// <summary>
        /// Holds the token returned by a successful code verification; it stays empty until then
        /// and is sent as Code in the password update.
        /// </summary>
        private string _PasswordResetGUID = "";
        /// <summary>
        /// Prefills the email entry so the user can confirm or edit it before requesting a code.
        /// </summary>
        public ResetPasswordPage(string email) {
            InitializeComponent();
            entryResetEmail.Text = email;
        }

        void BtnLoginUser_OnClicked(object sender, System.EventArgs e) {
            AttemptLogin();
        }

        private async void AttemptLogin() {
            busyindicator.Title = "Processing Login";
            busyindicator.IsBusy = true;
            Refit.RestService.For<IRefitApi>(bridaNia.Constants.ApiUrl);
        }

        async void BtnRequestPasswordReset_OnClicked(object sender, System.EventArgs e) {
            try {
                busyindicator.Title = "Requesting Password Reset";
                busyindicator.IsBusy = true;
                Logger.DebugMsg("Password Reset API being called");
                // Assigns the client that the later handlers rely on, so verifying a code or
                // updating the password depends on this request having run first.
                _api = Refit.RestService.For<IRefitApi>(Constants.ApiUrl);
                var LResult = await _api.RequestPasswordResetEmail(entryResetEmail.Text.ToLower());
                Logger.DebugMsg("Password Reset API being called: Result -> " + LResult.ToString());
                // The two one-second pauses keep each busy message on screen long enough to read
                // before the code-entry grid appears.
                await System.Threading.Tasks.Task.Delay(1000);
                busyindicator.Title = "Password Reset Confirmed";
                await System.Threading.Tasks.Task.Delay(1000);
                Logger.DebugMsg("Grid Enter Code -> Visible:true");
                busyindicator.IsBusy = false;
                gridRequestReset.IsVisible = false;
                gridEnterCode.IsVisible = true;
                LabelCodeEmailPrompt.Text = "Please check your email and supply the 4 digit code sent to " + entryResetEmail.Text.ToLower();
                maskedCode.Focus();
            }
            catch (System.Exception Ex) {
                busyindicator.IsBusy = false;
                Logger.Exception(Ex, "Password Reset Error");
            }
        }

        async void BtnSetNewPassword_OnClicked(object sender, System.EventArgs e) {
            try
            {
                busyindicator.Title = "Updating Password";
                busyindicator.IsBusy = true;
                bool LResult = await _api.UpdatePassword(new DtoPasswordChangeRequest { Code = _PasswordResetGUID, Pwd = entryNewPassword.Text, Email = entryResetEmail.Text.ToLower() });
                // Both outcomes show a message for two seconds and then pop the page; only the
                // wording differs.
                if (LResult)
                {
                    busyindicator.Title = "Your password has been reset";
                    await System.Threading.Tasks.Task.Delay(2000);
                    busyindicator.IsBusy = false;
                    Navigation.PopAsync();
                }
                else
                {
                    busyindicator.Title = "Your password reset failed, please try again";
                    await System.Threading.Tasks.Task.Delay(2000);
                    busyindicator.IsBusy = false;
                    Navigation.PopAsync();
                }
            }
            catch (Exception Ex)
            {
                busyindicator.Title = "Something went wrong, please try again";
                await System.Threading.Tasks.Task.Delay(2000);
                busyindicator.IsBusy = false;                
            }            
        }

        async private void ValidateCode()
        {
            // Runs on every keystroke but acts only at exactly four characters: typing the fourth
            // digit triggers verification, while the first three return at once.
            if (maskedCode.Text.Length != 4)
                return;
            maskedCode.Unfocus();
            busyindicator.Title = "Verifying";
            busyindicator.IsBusy = true;
            try
            {
                var LResult = await _api.VerifyPasswordResetCode(new DtoPasswordChangeCodeVerification { Code = maskedCode.Text, Email = entryResetEmail.Text.ToLower() });
                // An empty string from the server means the code was rejected; any other value is
                // taken as the reset token.
                if (LResult!="")
                {
                    _PasswordResetGUID = LResult;
                    gridEnterCode.IsVisible = false;
                    gridEnterNewPassword.IsVisible = true;
                    busyindicator.IsBusy = false;
                }
                else
                {
                    busyindicator.Title = "Verification failed. Please try again";
                    await System.Threading.Tasks.Task.Delay(2000);
                    // Clearing the field raises TextChanged again, but at length zero ValidateCode
                    // returns immediately, so no second request is sent.
                    maskedCode.Text = "";
                    busyindicator.IsBusy = false;
                    maskedCode.Focus();
                }
            }
            catch (Exception ex)
            {
                busyindicator.IsBusy = false;
                Logger.Exception(ex, "Error validating verification code");
            }
                
        }

        private void MaskedCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // ValidateCode is async void and cannot be awaited, so this handler returns at once
            // and errors are handled inside ValidateCode's own try block.
            ValidateCode();
        }
    }
}
