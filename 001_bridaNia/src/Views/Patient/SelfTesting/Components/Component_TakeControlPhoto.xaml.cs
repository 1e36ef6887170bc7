/*
 * Lets the user photograph the control line of a self test with the Plugin.Media camera and
 * records the result on the SelfTest and controller passed in at construction. After a photo is
 * taken, the self test gets a timestamp, the "timer_running" progress value and the photo path. It
 * is then saved to preferences, and the path is also stored under its own preference key. Only
 * after that is the controller told to move to the next stage. Two helper methods copy a picked
 * FileResult into the cache or app-data folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using bridaNia.Api.Models;
using bridaNia.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridaNia.Views.Patient.SelfTesting.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Component_TakeControlPhoto : ContentView
    {
        private SelfTestController controller;
        private SelfTest selfTest;

        public Component_TakeControlPhoto(SelfTestController _controller,SelfTest _selfTest)
        {
            InitializeComponent();
            controller = _controller;
            selfTest = _selfTest;
        }

        /// <summary>
        /// The call is not awaited, so TakePhoto must catch and log its own exceptions.
        /// </summary>
        private async void ButtonPhotographControlLine_OnClicked(object sender, EventArgs e)
        {
            TakePhoto("control");
        }

        private async void TakePhoto(string _type)
        {
            try 
            {
                string file = "";
                
                IMedia mediaService = CrossMedia.Current;
                StoreCameraMediaOptions cameraOptions = new StoreCameraMediaOptions();
                cameraOptions.Directory = "bridaNiaTestResult";
                // The name comes from the type; "control" gives bridaNiaTestControl_control.png.
                cameraOptions.Name = "bridaNiaTestControl_" + _type + ".png";
                cameraOptions.RotateImage = false;
                cameraOptions.PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium;
                cameraOptions.MaxWidthHeight = 320;

                // ConfigureAwait(true) resumes on the captured context, so the updates below run
                // on the thread that started the capture.
                MediaFile mediaFile = await mediaService.TakePhotoAsync(cameraOptions)
                   .ConfigureAwait(true);

                // A null MediaFile, as from a cancelled capture, leaves file null and ends the
                // method.
                file = mediaFile?.Path;

            if (file == null)
                    return;
                
            if (_type == "control")
            {
                try
                {
                    Logger.DebugMsg("ControlImage:" + file);
                    Console.WriteLine("ControlImage:" + file);
                    selfTest.DtControlUtc = DateTimeOffset.Now;
                    selfTest.TestProgress = "timer_running";
                    selfTest.ControlUrl = file;
                    await SelfTestMethods.StoreSelftestInPreferencesAsync(selfTest);

                    Preferences.Set("SelfTestControlPhotoPath",file);
                    // This runs only after the self test has been saved; if any step above throws,
                    // the catch logs it and the stage does not advance.
                    controller.ProgressSelfTestStage(false);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "TakePhoto()");
                }
            }
            }
            catch (Exception e)
            {
                Logger.Exception(e,"TakePhoto("+_type+")"); 
            }
        }

        private async Task<string> LoadPhotoAsync(FileResult photo)
        {
            if (photo == null)
                return null;

            // save the file into local storage
            var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
            // The copy keeps the photo's own file name, so photos with the same name go to the
            // same cached path.
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            return newFile;
        }

        private async Task<string> LoadAndCompressPhotoAsync(FileResult photo)
        {
            var PhotoPath = "";
            
            if (photo == null)
                return null;

            // save the file into local storage
            var newFile = Path.Combine(FileSystem.AppDataDirectory, photo.FileName);
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            Console.WriteLine("Returning Photopath:"+PhotoPath);
            return PhotoPath;
        }
    }
}
