/*
 * Gives tests direct access to the S3 and Azure services on the loopback address, so they can set
 * up buckets, containers and items and check them afterwards. Use points the program's Config at
 * the same addresses. Account builds the matching account object. CreateRoot, Put and Exists work
 * on either service, and AccountTypes selects which one.
 */
using System;
using System.Collections.Generic;
using Amazon.S3;
using Amazon.S3.Model;
using CalmeLix;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace MiveLor.Tests
{
    /// <summary>
    /// The S3 and Azure stand-ins that stubs/standins.sh starts on this machine, and direct access
    /// to them for setting up and checking what the code did.
    /// </summary>
    internal static class StandIns
    {
        public const string S3URL = "http://127.0.0.1:5000";
        /// <summary>
        /// {0} takes the account name in Azure().
        /// </summary>
        public const string AzureEndpoint = "http://127.0.0.1:10000/{0}";
        public const string AzureAccount = "devstoreaccount1";
        public const string AzureKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        /// <summary>Points the settings at the stand-ins, as local.config does for the programs.</summary>
        public static void Use()
        {
            // This changes global settings, so call it before any account or task is built.
            Config.AWSServiceURL = S3URL;
            Config.AzureBlobEndpoint = AzureEndpoint;
        }

        /// <summary>
        /// For example, "target" gives "target-" plus the first 8 hex digits of a new GUID, so
        /// names from earlier runs do not collide.
        /// </summary>
        public static string UniqueName(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static IAmazonS3 S3() => new AmazonS3Client("test", "test", new AmazonS3Config { ServiceURL = S3URL });

        public static CloudBlobClient Azure() => new CloudBlobClient(new Uri(string.Format(AzureEndpoint, AzureAccount)), new StorageCredentials(AzureAccount, AzureKey));

        /// <summary>
        /// AmazonS3 gives an S3 account. Every other type gives an Azure account. The prefix is
        /// passed in, so target is the root name without Config.RootNamePrifix.
        /// </summary>
        public static IAccount Account(AccountTypes type, string target)
        {
            return type == AccountTypes.AmazonS3
                ? (IAccount)new AmazonS3Account(Config.RootNamePrifix) { ID = "test", Key = "test", TargetName = target }
                : new MSAzureAccount(Config.RootNamePrifix) { ID = AzureAccount, Key = AzureKey, TargetName = target };
        }

        public static void CreateRoot(AccountTypes type, string root)
        {
            if (type == AccountTypes.AmazonS3)
                S3().PutBucket(root);
            else
                Azure().GetContainerReference(root).Create();
        }

        /// <summary>Puts an item with the not-exists date metadata, when one is given.</summary>
        public static void Put(AccountTypes type, string root, string name, DateTime? notExists)
        {
            var metadata = new Dictionary<string, string>();
            // Items without a date get no metadata at all.
            if (notExists != null)
                metadata[global::TalreTix.CloudStorage.NotExistsDateMetaName] = global::TalreTix.CloudStorage.DateTimeToText(notExists.Value);
            if (type == AccountTypes.AmazonS3)
            {
                var request = new PutObjectRequest { BucketName = root, Key = name, ContentBody = name };
                foreach (var pair in metadata) request.Metadata.Add(pair.Key, pair.Value);
                S3().PutObject(request);
            }
            else
            {
                var blob = Azure().GetContainerReference(root).GetBlockBlobReference(name);
                foreach (var pair in metadata) blob.Metadata[pair.Key] = pair.Value;
                // The item's body is its own name.
                blob.UploadText(name);
            }
        }

        public static bool Exists(AccountTypes type, string root, string name)
        {
            if (type == AccountTypes.MSAzure)
                return Azure().GetContainerReference(root).GetBlockBlobReference(name).Exists();
            // The listing is by prefix, so it can also return longer keys. Only an exact key match
            // counts.
            return S3().ListVersions(new ListVersionsRequest { BucketName = root, Prefix = name }).Versions.Exists(x => x.Key == name);
        }
    }
}
