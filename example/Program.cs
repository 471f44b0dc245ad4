/*
 * Plays the host application: hands a configuration read from the environment to IocManager,
 * then runs each job of AliOSSStorage once and prints what the service answered.
 */
using Microsoft.Extensions.Configuration;
using PrileVan.AliOSS;
using PrileVan.Core.Dependency;
using System;
using System.IO;
using System.Text;

// Registration has to come first: Resolve reads the dictionary by indexer, so an IConfiguration
// that was never registered throws KeyNotFoundException instead of returning null.
IocManager.Register<IConfiguration>(new ConfigurationBuilder().AddEnvironmentVariables().Build());
var bucket = AliOSSStorage.POS_BUCKET_NAME;
var notes = "/POS/notes.txt";
var report = "/POS/report.txt";

AliOSSStorage.UploadFile(notes, new MemoryStream(Encoding.UTF8.GetBytes("Hello from a stream")), bucket);
var localFile = Path.GetTempFileName();
File.WriteAllText(localFile, "Hello from a file");
AliOSSStorage.UploadFile(report, localFile, bucket);

// Runs after both uploads, so both keys are under /POS when the listing is taken.
Console.WriteLine("Files under /POS: " + string.Join(", ", AliOSSStorage.GetFilePaths("/POS", bucket)));
Console.WriteLine(notes + " exists: " + AliOSSStorage.ExistsFile(notes, bucket));
Console.WriteLine("URL: " + AliOSSStorage.GetFullFileUrl(notes, bucket));
Console.WriteLine("Text: " + AliOSSStorage.DownloadString(notes, bucket, null));
// BitConverter.ToString prints each byte as two hex digits joined by hyphens, so the bytes of the
// local file show as written.
Console.WriteLine("Bytes: " + BitConverter.ToString(AliOSSStorage.DownloadData(report, bucket)));
AliOSSStorage.DeleteFile(notes, bucket);
Console.WriteLine("After DeleteFile, exists: " + AliOSSStorage.ExistsFile(notes, bucket));
// ClearBucket takes no prefix, so it also removes report.txt; the count printed next is expected
// to be 0.
AliOSSStorage.ClearBucket(bucket);
Console.WriteLine("After ClearBucket, files under /POS: " + AliOSSStorage.GetFilePaths("/POS", bucket).Count);
