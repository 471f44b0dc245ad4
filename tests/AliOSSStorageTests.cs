/*
 * Each job of AliOSSStorage against the stand-in service, configured as the example does. The
 * tests share one bucket that ClearBucket empties, so they stay in one class, run one at a time.
 */
using Microsoft.Extensions.Configuration;
using PrileVan.Core.Dependency;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PrileVan.AliOSS.Tests
{
    public class AliOSSStorageTests
    {
        /// <summary>
        /// A const can only take its value from another const, so POS_BUCKET_NAME has to stay a
        /// compile-time constant for this line to build.
        /// </summary>
        private const string Bucket = AliOSSStorage.POS_BUCKET_NAME;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; Register
        /// assigns by indexer, so registering again replaces the instance rather than throwing.
        /// </summary>
        public AliOSSStorageTests()
        {
            IocManager.Register<IConfiguration>(new ConfigurationBuilder().AddEnvironmentVariables().Build());
        }

        private static void Upload(string ossFilePath, byte[] content)
        {
            AliOSSStorage.UploadFile(ossFilePath, new MemoryStream(content), Bucket);
        }

        [Fact]
        public void UploadFromStreamDownloadsAsBytesUnderTheKeyAsGiven()
        {
            // The leading slash and the doubled slash are kept on purpose: the download must find
            // the object under exactly the same string that was uploaded.
            Upload("/POS//Attachment/603485/a.png", new byte[] { 0, 255 });
            Assert.Equal(new byte[] { 0, 255 }, AliOSSStorage.DownloadData("/POS//Attachment/603485/a.png", Bucket));
        }

        [Fact]
        public void UploadFromLocalFile()
        {
            var localFile = Path.GetTempFileName();
            File.WriteAllText(localFile, "local");
            AliOSSStorage.UploadFile("file.txt", localFile, Bucket);
            Assert.Equal("local", AliOSSStorage.DownloadString("file.txt", Bucket, null));
        }

        [Fact]
        public void DownloadStringDecodesWithGivenEncodingElseUtf8()
        {
            // Latin-1 stores é as one byte and UTF-8 as two, so each file decodes to "café" only
            // with its matching encoding; passing null must mean UTF-8.
            Upload("latin1.txt", Encoding.Latin1.GetBytes("café"));
            Upload("utf8.txt", Encoding.UTF8.GetBytes("café"));
            Assert.Equal("café", AliOSSStorage.DownloadString("latin1.txt", Bucket, Encoding.Latin1));
            Assert.Equal("café", AliOSSStorage.DownloadString("utf8.txt", Bucket, null));
        }

        [Fact]
        public void GetFilePathsListsDirectFilesPastOnePageWithOrWithoutSlash()
        {
            // Range(100, 120) yields 100 through 219, all three digits, so ordinal order equals
            // numeric order and matches this list; 120 keys exceed the service's default page of
            // 100, forcing a second page.
            var files = Enumerable.Range(100, 120).Select(i => "list/" + i).ToList();
            files.ForEach(x => Upload(x, new byte[1]));
            // Sits one level deeper, so it must be left out of both listings below.
            Upload("list/sub/deeper.txt", new byte[1]);
            Assert.Equal(files, AliOSSStorage.GetFilePaths("list", Bucket));
            // The trailing slash must not change the result.
            Assert.Equal(files, AliOSSStorage.GetFilePaths("list/", Bucket));
        }

        [Fact]
        public void ExistsFileIsFalseForMissingKeyAndAfterDeleteFile()
        {
            Upload("exists.txt", new byte[1]);
            Assert.True(AliOSSStorage.ExistsFile("exists.txt", Bucket));
            Assert.False(AliOSSStorage.ExistsFile("missing.txt", Bucket));
            AliOSSStorage.DeleteFile("exists.txt", Bucket);
            Assert.False(AliOSSStorage.ExistsFile("exists.txt", Bucket));
        }

        [Fact]
        public void ClearBucketEmptiesMoreThanOneBatchAndTakesAnEmptyBucket()
        {
            // 1001 keys are one more than the service deletes in a single request, so ClearBucket
            // has to split them into batches.
            Enumerable.Range(0, 1001).ToList().ForEach(i => Upload("clear/" + i, new byte[1]));
            AliOSSStorage.ClearBucket(Bucket);
            Assert.Empty(AliOSSStorage.GetFilePaths("clear", Bucket));
            // Clearing a bucket that is already empty must not throw.
            AliOSSStorage.ClearBucket(Bucket);
        }

        [Fact]
        public void GetFullFileUrlJoinsBucketEndpointAndKey()
        {
            // The environment configuration provider turns the double underscores into colons, so
            // this is the same endpoint setting the library reads through IConfiguration.
            var endpoint = Environment.GetEnvironmentVariable("AppSettings__AliOSS__EndPoint");
            Assert.Equal("https://erp-pos." + endpoint + "/a.txt", AliOSSStorage.GetFullFileUrl("a.txt", Bucket));
        }
    }
}
