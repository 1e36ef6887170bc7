/*
 * Uploads local image files as uniquely named blobs into the "scripts" container of the storage
 * account given by a connection string constant. The constructor resolves the container reference
 * before any upload. If that fails, every upload returns an empty string.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public class AzureScriptStorage
    {
        private CloudBlobContainer script_container;

        public AzureScriptStorage()
        {
            // The async void initializer contains no await, so it finishes before the constructor
            // returns.
            InitScriptBlobContainer();
        }

        private async void InitScriptBlobContainer()
        {
            try
            {

                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(Constants.ScriptStorageConnectionString);

                CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                script_container = blobClient.GetContainerReference("scripts");

            }
            catch (Exception) { }
        }

        public async Task<string> UploadImage(string imageToUpload)
        {
            try
            {
                string name = Guid.NewGuid().ToString();
                // Every blob gets a fresh GUID plus ".png", whatever the source file's format.
                CloudBlockBlob blockBlob = script_container.GetBlockBlobReference(name + ".png");
                await blockBlob.UploadFromFileAsync(imageToUpload);
                return blockBlob.Uri.OriginalString;
            }
            catch (Exception) { return ""; }

        }
    }
}
