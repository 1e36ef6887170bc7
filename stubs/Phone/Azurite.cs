// Phone stand-in: points the app's blob storage settings at Azurite (stand-in for Azure Blob Storage) and makes the containers the app uploads to.
using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace PhoneStandIn
{
    public partial class Phone
    {
        /// <summary>Azurite's well-known development account and key.</summary>
        const string DevAccount = "devstoreaccount1";
        const string DevKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        /// <summary>Creates the containers the app uploads to at Azurite's blob endpoint <paramref name="url"/> (readable by URL,
        /// as the app and its backend read them) and sets the storage settings not set already to its development account:
        /// the connection strings, and for the self-test photos the container's address with a SAS allowed to write.</summary>
        static void UseAzurite(string url, Dictionary<string, string> settings)
        {
            string connection = "AccountName=" + DevAccount + ";AccountKey=" + DevKey
                + ";BlobEndpoint=" + url.TrimEnd('/') + "/" + DevAccount + ";";
            var client = CloudStorageAccount.Parse(connection).CreateCloudBlobClient();
            foreach (var name in new[] { "profile", "scripts", "testimage" })
                client.GetContainerReference(name).CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).Wait();
            var testimage = client.GetContainerReference("testimage");
            string sas = testimage.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                Permissions = SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Write,
                SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddDays(30)
            });
            settings.TryAdd("ProfileStorageConnectionString", connection);
            settings.TryAdd("ScriptStorageConnectionString", connection);
            settings.TryAdd("SelfTestStorageUrl", testimage.Uri + "/");
            settings.TryAdd("SelfTestStorageSas", sas);
        }
    }
}
