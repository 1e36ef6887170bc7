/*
 * Uploads a local video to the "vids" container in Azure Blob Storage under a new GUID name with
 * the extension ".mp4". Upload progress is reported to a Component_Confirmation page as a progress
 * bar value from 0 to 80. The per-instance fields carry the file size and the last reported byte
 * count between progress callbacks.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using bridaNia.Services;
using bridaNia.Views.Patient.SelfTesting.Components;
using System;
using System.IO;
using System.Threading.Tasks;

namespace bridaNia.Helpers
{
    public class VideoBlobStorageService
	{
		private Component_Confirmation _confirmationPage;
		private string connectionString;	
		private string containerName;

		private long _lastBytes;
		private long uploadFileSize;

		public VideoBlobStorageService(Component_Confirmation confirmationPage, string connectionString)
		{
             _confirmationPage = confirmationPage;
            this.connectionString = connectionString;
            containerName = "vids";
        }

		/// <summary>
		/// Returns the blob name. The local file is deleted only after a successful upload. On
		/// failure the error is logged and rethrown, and the file is kept.
		/// </summary>
		public async Task<string> UploadBlob(string fileToUploadPath, long fileSize)
		{
			uploadFileSize = fileSize;
			Progress<long> progressHandler = new Progress<long>();
			progressHandler.ProgressChanged += UploadProgressChanged;
			string fileName = Guid.NewGuid().ToString() + ".mp4";
			try
			{
				BlobClient blobClient = new BlobClient(connectionString, containerName, fileName);
				await blobClient.UploadAsync(fileToUploadPath, default, default, default, progressHandler);
				File.Delete(fileToUploadPath);
			}
			catch (Exception ex)
			{
				Logger.DebugMsg(string.Format("Upload failed: {0}", ex.Message));
				throw;
			}

			return fileName;
		}

		private double GetProgressPercentage(double totalSize, double currentSize)
		{
			return (currentSize / totalSize) * 100;
		}

		private void UploadProgressChanged(object sender, long bytesUploaded)
		{
			// Progress is reported only after more than 102,400 new bytes, which limits UI
			// updates.
			if (bytesUploaded - _lastBytes > 1024 * 100)
			{
				_lastBytes = bytesUploaded;
				Logger.DebugMsg(string.Format("Upload Progress: {0}%", (int)GetProgressPercentage(uploadFileSize, bytesUploaded)));
				// The percentage is truncated before scaling to 80. For example, 500,000 of
				// 1,000,000 bytes is 50%, shown as 40, and 55.9% becomes 55 and then 44.
				var overall = (int)GetProgressPercentage(uploadFileSize, bytesUploaded) * 0.8;
				_confirmationPage.UpdateProgressBar(Convert.ToInt16(Math.Round(overall,0)));
			}
		}
	}
}
