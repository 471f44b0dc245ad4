/*
 * Wraps cloud object-storage operations in static methods that share three connection settings,
 * read once from the dependency container's configuration when the class is first used. The
 * upload, delete, existence and listing methods each build a fresh OssClient from those settings
 * and call the SDK directly. The two download methods do not use the client. They fetch over HTTPS
 * from the address that GetFullFileUrl builds.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using PrileVan.Core.Dependency;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace PrileVan.AliOSS
{
    public static class AliOSSStorage
    {
        /// <summary>
        /// Set only in the static constructor. Each falls back to a fixed value when its
        /// configuration key is missing, so later calls never read null here.
        /// </summary>
        private static readonly string _accessKeyId;
        private static readonly string _accessKeySecret;
        private static readonly string _endpoint;


        /// <summary>
        /// Bucket name that callers may pass as bucketName; no method in this class uses it itself.
        /// </summary>
        public const string POS_BUCKET_NAME = "erp-pos";

        /// <summary>
        /// Runs once, before the first member access; if resolving or reading the configuration
        /// throws here, the type fails to initialise and every later call to it throws.
        /// </summary>
        static AliOSSStorage()
        {
            var config = IocManager.Resolve<IConfiguration>();
            _accessKeyId = config.GetSection("AppSettings:AliOSS:AccessKeyId")?.Value ?? "YOUR_ACCESS_KEY_ID";
            _accessKeySecret = config.GetSection("AppSettings:AliOSS:AccessKeySecret")?.Value ?? "YOUR_ACCESS_KEY_SECRET";
            _endpoint = config.GetSection("AppSettings:AliOSS:EndPoint")?.Value ?? "oss-cn-shenzhen.aliyuncs.com";
        }

        /// <summary>
        /// 上传文件(对已存在的Object的访问权限不生效, 只对新上传的Object生效。)
        /// </summary>
        /// <param name="ossFilePath">如：/POS//Attachment/603485/5d6d94cd6f7245f69f8f8d93ecca6da0.png</param>
        /// <param name="content"></param>
        /// <param name="bucketName"></param>
        public static void UploadFile(string ossFilePath, Stream content, string bucketName)
        {
            // Each call creates its own client; PutObject replaces any object already stored under
            // the same key.
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);
            ossClient.PutObject(bucketName, ossFilePath, content);
        }

        /// <summary>
        /// 上传文件(对已存在的Object的访问权限不生效, 只对新上传的Object生效。)
        /// </summary>
        /// <param name="ossFilePath">如：/POS//Attachment/603485/5d6d94cd6f7245f69f8f8d93ecca6da0.png</param>
        /// <param name="filePath"></param>
        /// <param name="bucketName"></param>
        public static void UploadFile(string ossFilePath, string filePath, string bucketName)
        {
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);
            ossClient.PutObject(bucketName, ossFilePath, filePath);
        }

        public static void ClearBucket(string bucketName)
        {
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);


            // Lists 100 keys per request, and each response's NextMarker becomes the next
            // request's Marker until IsTruncated is false. For example, 250 objects take three
            // list calls, and every key is collected before anything is deleted.
            string nextMarker = string.Empty;
            var fileNames = new List<string>();
            ObjectListing result = null;
            do
            {
                var listObjectsRequest = new ListObjectsRequest(bucketName) { Marker = nextMarker, MaxKeys = 100 };
                result = ossClient.ListObjects(listObjectsRequest);
                foreach (var summary in result.ObjectSummaries)
                {
                    fileNames.Add(summary.Key);
                }
                nextMarker = result.NextMarker;
            } while (result.IsTruncated);

            // An empty bucket skips the delete request entirely; quiet set to false asks the
            // service to report each deleted key. The service takes at most 1000 keys a request.
            if (fileNames.Any())
            {
                bool quiet = false;
                foreach (var keys in fileNames.Chunk(1000))
                {
                    DeleteObjectsRequest deleteObjectsRequest = new DeleteObjectsRequest(bucketName, keys, quiet);
                    ossClient.DeleteObjects(deleteObjectsRequest);
                }
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="ossFilePath"></param>
        public static void DeleteFile(string ossFilePath, string bucketName)
        {
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);
            ossClient.DeleteObject(bucketName, ossFilePath);
        }

        /// <summary>
        /// 是否存在文件
        /// </summary>
        /// <param name="ossFilePath"></param>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public static bool ExistsFile(string ossFilePath, string bucketName)
        {
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);

            return ossClient.DoesObjectExist(bucketName, ossFilePath);
        }

        /// <summary>
        /// 获取文件夹下的所有文件Path
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="ossDirPath">/POS/</param>
        public static List<string> GetFilePaths(string ossDirPath, string bucketName)
        {
            // Adds a trailing slash so that "/POS" and "/POS/" list the same folder.
            if (!ossDirPath.EndsWith("/"))
            {
                ossDirPath += "/";
            }
            OssClient ossClient = new OssClient(_endpoint, _accessKeyId, _accessKeySecret);
            bool truncated = true;
            string nextMarker = string.Empty;
            var list = new List<string>();
            do
            {
                var listObjectsRequest = new ListObjectsRequest(bucketName);
                listObjectsRequest.Prefix = ossDirPath;
                listObjectsRequest.Marker = nextMarker;
                listObjectsRequest.MaxKeys = 100;
                // With "/" as the delimiter, only keys directly under the prefix appear in
                // ObjectSummaries. Deeper keys are grouped as common prefixes and never added, so
                // subfolder contents are left out.
                listObjectsRequest.Delimiter = "/";
                ObjectListing result = ossClient.ListObjects(listObjectsRequest);
                list.AddRange(result.ObjectSummaries.Select(x => x.Key));

                nextMarker = result.NextMarker;
                truncated = result.IsTruncated;

            } while (truncated);
            return list;
        }

        public static string GetFullFileUrl(string ossFilePath, string bucketName)
        {
            return "https://" + bucketName + "." + _endpoint + "/" + ossFilePath;
        }

        public static string DownloadString(string ossFilePath, string bucketName, Encoding encoding)
        {
            // The request is built from the URL alone and carries none of the configured keys.
            using (WebClient client = new WebClient())
            {
                // A null encoding falls back to UTF-8 when decoding the response body.
                client.Encoding = encoding ?? Encoding.UTF8;

                string fullURL = GetFullFileUrl(ossFilePath, bucketName);
                return client.DownloadString(fullURL);
            }
        }

        /// <summary>
        /// Uses the same URL and the same request without the keys as DownloadString, but returns
        /// the raw bytes with no decoding.
        /// </summary>
        public static byte[] DownloadData(string ossFilePath, string bucketName)
        {
            using (WebClient client = new WebClient())
            {
                string fullURL = GetFullFileUrl(ossFilePath, bucketName);
                return client.DownloadData(fullURL);
            }
        }

    }
}
