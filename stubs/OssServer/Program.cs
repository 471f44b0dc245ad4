/*
 * Stands in for the Aliyun OSS service: keeps objects in memory by bucket (the host's first label)
 * and key (the path after its first "/", as it comes). stubs/run.sh gives it HTTPS and a port.
 */
using System.Collections.Concurrent;
using System.Xml.Linq;

var objects = new ConcurrentDictionary<(string Bucket, string Key), byte[]>();
var app = WebApplication.Create(args);
app.Run(async context =>
{
    var request = context.Request;
    var bucket = request.Host.Host.Split('.')[0];
    var key = request.Path.Value.Substring(1);
    var query = request.Query;
    if (request.Method == "PUT")
    {
        var body = new MemoryStream();
        await request.Body.CopyToAsync(body);
        objects[(bucket, key)] = body.ToArray();
    }
    else if (request.Method == "DELETE")
    {
        objects.TryRemove((bucket, key), out _);
    }
    else if (request.Method == "POST" && query.ContainsKey("delete"))
    {
        var delete = await XElement.LoadAsync(request.Body, LoadOptions.None, default);
        if (delete.Elements().Count() > 1000)
        {
            // The service's limit per request; it then deletes nothing.
            context.Response.StatusCode = 400;
            return;
        }
        foreach (var deleted in delete.Descendants("Key"))
        {
            objects.TryRemove((bucket, deleted.Value), out _);
        }
    }
    else if (request.Method == "GET" && key == "")
    {
        // One page in ordinal order; with a delimiter, no keys in subfolders.
        string prefix = query["prefix"].ToString(), marker = query["marker"].ToString(), delimiter = query["delimiter"].ToString();
        var maxKeys = int.TryParse(query["max-keys"], out var parsed) ? parsed : 100;
        var keys = objects.Keys.Where(x => x.Bucket == bucket).Select(x => x.Key)
            .Where(x => x.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(x, marker) > 0)
            .Where(x => delimiter == "" || !x.Substring(prefix.Length).Contains(delimiter))
            .OrderBy(x => x, StringComparer.Ordinal).ToList();
        var page = keys.Take(maxKeys).ToList();
        await context.Response.WriteAsync(new XElement("ListBucketResult",
            new XElement("IsTruncated", keys.Count > maxKeys),
            new XElement("NextMarker", page.LastOrDefault()),
            page.Select(x => new XElement("Contents", new XElement("Key", x)))).ToString());
    }
    else if (objects.TryGetValue((bucket, key), out var data))
    {
        context.Response.ContentLength = data.Length;
        await context.Response.Body.WriteAsync(data);
    }
    else
    {
        context.Response.StatusCode = 404;
    }
});
app.Run();
