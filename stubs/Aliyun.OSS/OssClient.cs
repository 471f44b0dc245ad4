/*
 * Stands in for the Aliyun OSS SDK's client: each call is one HTTPS request to
 * https://{bucket}.{endpoint}/{key}, and the service applies the listing's parameters. The access
 * keys are not sent; the stand-in service checks none.
 */
using Aliyun.OSS.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly string _endpoint;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _endpoint = endpoint;
        }

        public void PutObject(string bucketName, string key, Stream content)
        {
            Send(HttpMethod.Put, bucketName, key, new StreamContent(content));
        }

        public void PutObject(string bucketName, string key, string filePath)
        {
            using (var file = File.OpenRead(filePath))
            {
                PutObject(bucketName, key, file);
            }
        }

        public void DeleteObject(string bucketName, string key)
        {
            Send(HttpMethod.Delete, bucketName, key);
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            try
            {
                Send(HttpMethod.Head, bucketName, key);
                return true;
            }
            catch (OssException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            var query = "?prefix=" + Escape(request.Prefix) + "&marker=" + Escape(request.Marker)
                + "&max-keys=" + request.MaxKeys + "&delimiter=" + Escape(request.Delimiter);
            var result = XElement.Parse(Send(HttpMethod.Get, request.BucketName, query));
            return new ObjectListing
            {
                ObjectSummaries = result.Elements("Contents").Select(x => new OssObjectSummary { Key = (string)x.Element("Key") }),
                NextMarker = (string)result.Element("NextMarker"),
                IsTruncated = (bool)result.Element("IsTruncated"),
            };
        }

        public void DeleteObjects(DeleteObjectsRequest request)
        {
            var body = new XElement("Delete", request.Keys.Select(x => new XElement("Object", new XElement("Key", x))));
            // No Quiet element is sent with the keys, unlike the SDK, so the service always
            // answers as if quiet were off.
            Send(HttpMethod.Post, request.BucketName, "?delete", new StringContent(body.ToString()));
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        // Returns the body as text; an error status throws.
        private string Send(HttpMethod method, string bucketName, string keyOrQuery, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, "https://" + bucketName + "." + _endpoint + "/" + keyOrQuery) { Content = content };
            using (var response = _http.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new OssException(method + " " + keyOrQuery + ": " + response.StatusCode, response.StatusCode);
                }
                return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            }
        }
    }
}
