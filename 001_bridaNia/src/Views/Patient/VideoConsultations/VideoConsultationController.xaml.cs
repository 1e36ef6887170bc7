/*
 * Runs a patient video consultation as a series of stage components swapped into ComponentGrid,
 * driven by a Consultation object kept in Preferences. The constructor clears the stored
 * consultation, styles the step bar and starts initialisation, which stores a fresh "init"
 * consultation for the current user and then calls ProgressConsultationStage. Each call to
 * ProgressConsultationStage reads the stored consultation, or creates one if none is stored. It
 * slides the current component out, inserts the component that matches ConsultationProgress,
 * updates the stage bar and slides the new component in. ProgressConsultationStage is public, and
 * each stage component receives this page instance. At "consultation_completed_pending" it starts
 * the dashboard's completed-consultation timer and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using bridaNia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static bridaNia.Helpers.ConsultationMethods;
using static bridaNia.Helpers.UserMethods;

namespace bridaNia.Views.Patient.VideoConsultations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoConsultationController : ContentPage
    {
        /// <summary>
        /// Dashboard that opened this page; it is read only at the completed-pending stage, to
        /// start its completed-consultation timer.
        /// </summary>
        private DashboardPageV3 _dash;
        private string _busyIndicatorText = "Preparing";
        public VideoConsultationController(DashboardPageV3 dash)
        {
            InitializeComponent();
            _dash = dash;
            // Clears any consultation left by an earlier page instance, so the stage flow starts
            // from state that this instance builds.
            Preferences.Remove("CurrentConsultation");
            Console.WriteLine("SelfTestController appearing");
            SetProgressBarStyle();
            SetStepBarStyle();
            // The call is not awaited, so the constructor returns while initialisation continues
            // after its 100 ms delay.
            InitPageAsync();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
        private async Task<bool> InitPageAsync()
        {
            await System.Threading.Tasks.Task.Delay(100);
            // InitCleanTest_ForTestingOnly is async void, so control returns here at its first
            // await; ProgressConsultationStage can therefore run before the new consultation is
            // stored, and in that case it builds one itself.
            InitCleanTest_ForTestingOnly();
            ProgressConsultationStage(true);
            return true; 
        }
        /// <summary>
        /// Builds an "init" consultation for the current user, replaces the avatar with the value
        /// from ApiService.GetUser, and stores the result.
        /// </summary>
        private async void InitCleanTest_ForTestingOnly()
        {
            var consultation = new Consultation()
            {
                DtUtcCreated = DateTime.UtcNow,
                ConsultationProgress = "init",
            };
            // The uuid argument is not read by GetSubProfileForUUIDAsync, which always builds the
            // profile from the current user.
            consultation.Patient = await GetSubProfileForUUIDAsync(""); //temp get current user
            var user = await ApiService.GetUser(consultation.Patient.UUID);
            // Replaces the local avatar path set by GetSubProfileForUUIDAsync with the avatar
            // value from the API user record.
            consultation.Patient.Avatar = user.Avatar;
            await StoreConsultationInPreferencesAsync(consultation);
        }
        /// <summary>
        /// OnPageFirstOpen only controls the transient title; every call reloads the consultation
        /// from Preferences and rebuilds the grid from its ConsultationProgress.
        /// </summary>
        public async void ProgressConsultationStage(Boolean OnPageFirstOpen = false)
        {
            var consultation = await FetchConsultationFromPreferencesAsync();
            if (consultation == null)
            {
                consultation = new Consultation()
                {
                    DtUtcCreated = DateTime.UtcNow,
                    ConsultationProgress = "init",
                };
                consultation.Patient = await GetSubProfileForUUIDAsync("");//temp get current user
                var user = await ApiService.GetUser(consultation.Patient.UUID);
                consultation.Patient.Avatar = user.Avatar;
                await StoreConsultationInPreferencesAsync(consultation);
                // Reads the stored copy back, so the code below works on what Preferences returned
                // rather than on the local object.
                consultation = await FetchConsultationFromPreferencesAsync();
                await System.Threading.Tasks.Task.Delay(1000);
            }
            if (OnPageFirstOpen)
            {
                // For example, progress "init" shows "Initializing Consultation" for one second,
                // and any other value shows "Resuming Consultation"; both titles are then cleared.
                if(consultation.ConsultationProgress == "init")
                {
                    this.Title = "Initializing Consultation";
                } 
                else
                {
                    this.Title = "Resuming Consultation";
                }
                await System.Threading.Tasks.Task.Delay(1000);
                this.Title = "";
            }

            // Shrinks the component to 0.9 over 100 ms, then moves it 500 units left over 150 ms,
            // so the old component is off screen before the children are replaced.
            await this.ComponentGrid.ScaleTo(0.9, 100, Easing.CubicIn);
            await this.ComponentGrid.TranslateTo(-500, 0, 150, easing: Easing.CubicIn);

            // Saves the consultation again before any component is built from it.
            await StoreConsultationInPreferencesAsync(consultation);

            // A progress value with no matching case changes neither the grid nor the stage bar,
            // but the slide-in below still runs.
            switch (consultation.ConsultationProgress)
            {
                // "init" and "configure_consultation" both show the configure component at stage
                // 1.
                case "init":
                    {
                        this.ComponentGrid.Children.Clear();
                        this.ComponentGrid.Children.Add(new bridaNia.Views.Patient.VideoConsultations.Components.Component_ConsultationConfigure(this, consultation));
                        this.Title = "";
                        SetStageBar(1);
                        break;
                    }
                case "configure_consultation":
                    {
                        this.ComponentGrid.Children.Clear();
                        this.ComponentGrid.Children.Add(new bridaNia.Views.Patient.VideoConsultations.Components.Component_ConsultationConfigure(this, consultation));
                        this.Title = "";
                        SetStageBar(1);
                        break;
                    }
                case "patient_call_init":
                    {
                        this.ComponentGrid.Children.Clear();
                        this.ComponentGrid.Children.Add(new Component_VideoCallP(this, consultation));
                        this.Title = "";
                        SetStageBar(3);
                        break;
                    }
                case "request_consultation":
                    {
                        this.ComponentGrid.Children.Clear();
                        this.ComponentGrid.Children.Add(new bridaNia.Views.Patient.VideoConsultations.Components.Component_ConsultationRequest(this, consultation));
                        this.Title = "";
                        SetStageBar(2);
                        break;
                    }
                // Empties the grid, starts the dashboard timer and closes the modal. PopModalAsync
                // is not awaited, so the slide-in below runs on the empty grid.
                case "consultation_completed_pending":
                    {
                        this.ComponentGrid.Children.Clear();
                        this._dash.Init_CheckForCompletedConsultations_Timer();
                        this.Title = "";
                        this.Navigation.PopModalAsync();
                        break;
                    }
            }
            await System.Threading.Tasks.Task.Delay(100);
            // Moves the content to 500 units right at full scale, then slides it to 0 over 300 ms,
            // so the new component enters from the right.
            this.ComponentGrid.TranslationX = 500;
            this.ComponentGrid.Scale = 1;
            await this.ComponentGrid.TranslateTo(0, 0, 300, easing: Easing.CubicOut);
        }
        /// <summary>
        /// Builds a Self SubProfile from the current user, takes address fields from the first
        /// address if there is one, and turns the avatar into a file path.
        /// </summary>
        private async Task<SubProfile> GetSubProfileForUUIDAsync(string uuid)
        {
            //=============================================
            //Getting the current user
            //=============================================
            var _user = UserMethods.GetCurrentUser();
            //=============================================
            //Converting it to the SubProfile class
            //========================================
            var subProfile = new SubProfile()
            {
                ProfileType = ProfileType.Self,
                Name = _user.Name,
                Surname = _user.Surname,
                Gender = _user.Gender,
                DateOfBirth = _user.DateOfBirth,
                PassportNumber = _user.PassportNumber,
                Phone = _user.MobileNumber,
            };
            if (_user.Addresses?.Count > 0)
            {
                subProfile.Street = _user.Addresses.First().Street1;
                subProfile.PostalCode = _user.Addresses.First().ZipAreaCode;
                subProfile.City = _user.Addresses.First().City;
                subProfile.Country = _user.Addresses.First().Country;
                subProfile.CountryISO = _user.Addresses.First().CountryISO;
            }
            subProfile.Avatar = _user.Avatar;
            // An empty avatar, or one that contains "default" in any letter case, maps to
            // "defaultavatar.png".
            if (string.IsNullOrEmpty(subProfile.Avatar) || subProfile.Avatar.ToLower().Contains("default"))
            {
                Console.WriteLine("Main User - empty avatar");
                subProfile.Avatar = "defaultavatar.png";
            }
            else
            {
                Console.WriteLine("Main User");
                Console.WriteLine(subProfile.Avatar);
                string fileName = subProfile.Avatar;
                // Keeps only the file name. For example, avatar "a/b/abc.jpg" becomes "abc.jpg"
                // under LocalApplicationData.
                fileName = Path.GetFileName(fileName);
                var _filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
                if (File.Exists(_filePath))
                {
                    subProfile.Avatar = _filePath;
                }
                else
                {
                    // When no local copy exists, the image is downloaded using the user's UUID,
                    // and the avatar is then set to the same local path.
                    AzureProfileStorage profileStorage = new AzureProfileStorage();
                    await profileStorage.DownloadProfileImageToFile(subProfile.Avatar, await GetUserUUIDAsync());
                    subProfile.Avatar = _filePath;
                }
            }
            subProfile.UUID = _user.UUID;
            return subProfile;
        }
        private async void SetStepBar(int step)
        {
        }
        /// <summary>
        /// For example, stage 3 marks stages 1 and 2 Completed and stage 3 InProgress. Stages 1 and
        /// 2 leave stage3 as it was, and values outside 1–4 change nothing.
        /// </summary>
        private async void SetStageBar(int stage)
        {
            switch (stage)
            {
                case 1:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
                    break;
                case 2:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;
                case 3:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage3.Status = Syncfusion.XForms.ProgressBar.StepStatus.InProgress;
                    break;
                case 4:
                    stage1.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage2.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    stage3.Status = Syncfusion.XForms.ProgressBar.StepStatus.Completed;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Completed steps get a white tick on a green circle with green track and progress line,
        /// and all three step states use circle markers.
        /// </summary>
        private async Task<bool> SetProgressBarStyle()
        {
            //Set ProgressBar for consultation stages
            stageProgress.InProgressStepStyle.MarkerFillColor = Color.FromHex("#1D85AC");
            stageProgress.CompletedStepStyle.MarkerContentType = Syncfusion.XForms.ProgressBar.StepContentType.Tick;
            stageProgress.CompletedStepStyle.MarkerContentFillColor = Color.White;
            stageProgress.CompletedStepStyle.MarkerFillColor = Color.Green;
            stageProgress.CompletedStepStyle.TrackColor = Color.Green;
            stageProgress.NotStartedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.CompletedStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.InProgressStepStyle.MarkerShapeType = Syncfusion.XForms.ProgressBar.StepShapeType.Circle;
            stageProgress.CompletedStepStyle.TrackColor = Color.Green;
            stageProgress.InProgressStepStyle.TrackColor = Color.Green;
            stageProgress.CompletedStepStyle.ProgressLineColor = Color.Green;
            return true;
        }
        private async Task<bool> SetStepBarStyle()
        {
            return true;
        }
        private async void ConfigureDisplay()
        {
            var isAndroid = (DeviceInfo.Platform == DevicePlatform.iOS) ? false : true;
        }
    }
}
