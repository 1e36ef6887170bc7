using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Threading.Tasks;

namespace bridaNia.Helpers
{
    //Class handles connection to Azure Microsoft Cloud Storage Account and the upload/download of Profile Images

    public class AzureProfileStorage
    {
        private CloudBlobContainer profile_container;

        /// <summary>
        /// Method - prepares the Azure Storage Account for storage and handling of Profile Images
        /// </summary>
        public AzureProfileStorage () {

            // Runs without being awaited, so the container may still be null right after
            // construction.
            InitProfileBlobContainer();

        }

        /// <summary>
        /// Serves to prparares the Azure Storage Account for storage and handling of Profile Images
        /// </summary>
        private async void InitProfileBlobContainer ()
        {
            // Any parse or client error is swallowed, leaving the container null; later uploads
            // then fail and return an empty string.
            try
            {

                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(Constants.ProfileStorageConnectionString);

                CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                profile_container = blobClient.GetContainerReference("profile");

            }
            catch (Exception) { }
        }


        /// <summary>
        /// Method for uploading Profile Images to the cloud
        /// </summary>
        /// <param name="imageToUpload">Profile Image to be upoaded</param>
        /// <returns>The URI to the uploaded image</returns>
        public async Task<String> UploadImage (String imageToUpload)
        {
            // Each upload gets a fresh GUID name with a .png extension, so uploads never overwrite
            // one another whatever the file holds.
            try {
                string name = Guid.NewGuid().ToString();
                CloudBlockBlob blockBlob = profile_container.GetBlockBlobReference(name + ".png");
                await blockBlob.UploadFromFileAsync(imageToUpload);
                // An empty string means the upload failed; callers must check for it rather than
                // for null.
                return blockBlob.Uri.OriginalString;
            } catch (Exception) { return ""; }

        }


        /// <summary>
        /// Method downloads image to the Moble device
        /// </summary>
        /// <param name="avatarUrl">The path on the cloud where the Profile image is stored</param>
        /// <param name="uuid"> The name of the Profile image</param>
        /// <returns></returns>
        public async Task<bool> DownloadProfileImageToFile(string avatarUrl, string uuid)
        {

            try
            {
                // The download is synchronous and blocks the calling thread until all bytes
                // arrive.
                using (var webClient = new System.Net.WebClient())
                {
                    byte[] fileData = webClient.DownloadData(avatarUrl);

                    try
                    {

                        // The local file keeps the last segment of the URL as its name; the uuid
                        // argument is not used.
                        string fileName = System.IO.Path.GetFileName(avatarUrl);                        
                                                
                        await File.WriteAllBytesAsync(System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            fileName), fileData);

                    }
                    catch (Exception) { }
                }

                // True means only that the download succeeded; a failed write to local storage is
                // swallowed and still returns true.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }
}
