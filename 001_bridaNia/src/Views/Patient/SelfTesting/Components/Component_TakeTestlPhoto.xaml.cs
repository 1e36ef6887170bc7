/*
 * A Xamarin.Forms view that takes a camera photo for a self-test and records it in the shared
 * SelfTest object. The constructor stores the controller and the test record. The button sends
 * "test" into TakePhoto, which, after a capture, sets the record's timestamp and progress string,
 * saves the record and the photo path to preferences, and then asks the controller to move to the
 * next stage.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bridaNia.Api.Models;
using bridaNia.Helpers;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_TakeTestPhoto : ContentView
    {
        SelfTestController controller;
        SelfTest selfTest;

        public Component_TakeTestPhoto(SelfTestController _controller, SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
        }

        /// <summary>
        /// Passes "test", so only the first branch of TakePhoto runs from this button.
        /// </summary>
        async void ButtonTakePhotograph_OnClicked(object sender, EventArgs e)
        {
            TakePhoto("test");
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; the outer catch logs
        /// them instead. The type string picks which record fields get written, and any value other
        /// than "test" or "control" stores nothing.
        /// </summary>
        async void TakePhoto(string _type)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                // With no usable camera it returns silently and leaves the test record untouched.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }
                string file = "";
                // The null-conditional turns a cancelled capture into a null path, which the check
                // below handles.
                file = (await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "bridaNiaTestResult",
                    Name = "bridaNiaTestResult_" + _type + ".png",
                    RotateImage = false,
                    PhotoSize = PhotoSize.Medium,
                    MaxWidthHeight = 320,

                }))?.Path;

                if (file == null)
                    return;

                // Fields are set before the record is stored, so the saved copy holds the new
                // progress, and the controller advances last.
                if (_type == "test")
                {
                    Logger.DebugMsg("TestImage:" + file);
                    selfTest.DtTestImageUtc = DateTimeOffset.Now;
                    selfTest.ControlDelayActive = false;
                    selfTest.TestProgress = "test_image_captured";
                    selfTest.Data.ImageUrl = file;
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                    Preferences.Set("SelfTestResultsPhotoPath", file);
                    controller.ProgressSelfTestStage( false);
                }
                else
                if (_type == "control")
                {
                    try
                    {
                        Logger.DebugMsg("ControlImage:" + file);
                        
                        selfTest.DtControlUtc = DateTimeOffset.Now;
                        selfTest.TestProgress = "timer_running";
                        selfTest.ControlUrl = file;
                        await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);
                        Preferences.Set("SelfTestControlPhotoPath", file);
                        controller.ProgressSelfTestStage( false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex, "TakePhoto()");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "TakePhoto(" + _type + ")");
            }
        }

        /// <summary>
        /// Returns null when no photo was given; otherwise copies it into the cache directory under
        /// its own file name and returns that path.
        /// </summary>
        async Task<string> LoadPhotoAsync(FileResult photo)
        {
            // canceled
            if (photo == null)
            {
                return null;
            }

            // save the file into local storage
            var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
            // Both using blocks close the source and target streams after the copy.
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            return newFile;
        }

    }
}
