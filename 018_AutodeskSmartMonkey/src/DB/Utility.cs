using System;
using System.Linq;
using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Amazon;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Amazon.Runtime;
using System.IO;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using Amazon.S3.Transfer;
using Amazon.S3;
using Amazon.S3.Model;

namespace Autodesk.SmartMonkey.DB
{
    public static class Utility
    {
        public static bool NeedUpdateCachedNotifications(ObservableCollection<NotificationDataBindingDecorator> oldNotifications, ObservableCollection<NotificationDataBindingDecorator> newNotifications)
        {
            if (oldNotifications == null && newNotifications == null)
                return false;

            if ((oldNotifications == null && newNotifications != null) || (oldNotifications != null && newNotifications == null))
                return true;

            if (oldNotifications.Count != newNotifications.Count)
                return true;

            foreach (NotificationDataBindingDecorator notification in newNotifications)
            {
                if (!oldNotifications.Contains(notification))
                    return true;
            }

            return false;
        }

        public static string UploadFileToStorage(string userId, string filePath)
        {
            SessionTokenDTO sessionToken = new SessionTokenDTO(string.Empty, userId);

            var tempCredentials = RestfulAPI.GetTemporaryCredentials(sessionToken);
            if (tempCredentials == null)
            {
                throw new Exception("Temporary credentials is null.");
            }
            Credentials cred = new Credentials
            {
                AccessKeyId = tempCredentials.AccessKeyId,
                Expiration = tempCredentials.Expiration,
                SecretAccessKey = tempCredentials.SecretAccessKey,
                SessionToken = tempCredentials.SessionToken
            };

            var storage = RestfulAPI.GetStorageConfiguration();
            if (storage == null)
            {
                throw new Exception("Storage configuration is null.");
            }
            string region = storage.Attributes["Region"];
            string bucket = storage.Attributes["DataLocation"];

            var s3Config = new AmazonS3Config()
            {
                MaxErrorRetry = 3,
                ForcePathStyle = true,
                RegionEndpoint = RegionEndpoint.GetBySystemName(region)
            };
            string serviceUrl;
            if (storage.Attributes.TryGetValue("ServiceURL", out serviceUrl))
            {
                s3Config.ServiceURL = serviceUrl;
            }

            using (var client = new AmazonS3Client(cred, s3Config))
            using (var transferUtility = new TransferUtility(client))
            {
                var uploadRequest = new TransferUtilityUploadRequest
                {
                    BucketName = bucket,
                    ContentType = "application/octet-stream",
                    FilePath = filePath,
                    InputStream = null,
                    Key = tempCredentials.Path,
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
                };

                transferUtility.Upload(uploadRequest);
            }
            return tempCredentials.Path;
        }
    }
}
