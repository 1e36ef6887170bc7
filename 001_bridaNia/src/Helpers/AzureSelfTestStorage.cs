/*
 * Uploads self-test images, from a file path or a byte array, as new blobs under a base URL
 * constant, signed with a shared access signature constant. Each upload builds its own blob
 * reference from those constants, so no container state is needed. Each returns the blob's
 * address, or an empty string on any failure.
 */
using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace bridaNia.Helpers
{
    public class AzureSelfTestStorage
    {
        CloudBlobContainer test_container;
        public AzureSelfTestStorage()
        {

        }

        private async void InitTestBlobContainer()
        {
            try
            {
                CloudBlobClient blobClient = CloudStorageAccount.Parse("https://blobstore.example/testimage?YOUR_SAS_TOKEN").CreateCloudBlobClient();
                test_container = blobClient.GetContainerReference("testimage");
            }
            catch (Exception) { }
        }

        public async Task<String> UploadImage(String imageToUpload)
        {
            try
            {
                StorageCredentials credentials = new StorageCredentials(Constants.SelfTestStorageSas);
                string name = Guid.NewGuid().ToString() + ".png";
                Uri uri = new Uri(Constants.SelfTestStorageUrl + name);
                CloudBlockBlob blockBlob = new CloudBlockBlob(uri, credentials);

                await blockBlob.UploadFromFileAsync(imageToUpload);
                return uri.OriginalString;
            }
            catch (Exception) { return ""; }
        }

        public async Task<String> UploadByteArrayImage(byte[] byteArray)
        {
            try
            {
                StorageCredentials credentials = new StorageCredentials(Constants.SelfTestStorageSas);
                string name = Guid.NewGuid().ToString() + ".png";
                Uri uri = new Uri(Constants.SelfTestStorageUrl + name);
                CloudBlockBlob blockBlob = new CloudBlockBlob(uri, credentials);

                // A null array throws inside the try and also yields an empty string.
                await blockBlob.UploadFromByteArrayAsync(byteArray, 0, byteArray.Length);
                return uri.OriginalString;
            }
            catch (Exception) { return ""; }
        }
    }
}
