/*
 * Stands in for the Aliyun OSS SDK's requests, results and error, with the members this library uses.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Aliyun.OSS
{
    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }
        public string Prefix { get; set; }
        public string Marker { get; set; }
        public int? MaxKeys { get; set; }
        public string Delimiter { get; set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; set; }
        public string NextMarker { get; set; }
        public bool IsTruncated { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
    }

    public class DeleteObjectsRequest
    {
        /// <summary>
        /// The quiet argument is dropped in this stub, while the SDK keeps it and in quiet mode
        /// leaves deleted keys out of its reply.
        /// </summary>
        public DeleteObjectsRequest(string bucketName, IList<string> keys, bool quiet)
        {
            BucketName = bucketName;
            Keys = keys;
        }

        public string BucketName { get; }
        public IList<string> Keys { get; }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
