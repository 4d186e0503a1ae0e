// Stand-in for the hosts the update feed, the release notes and the version policy are read from,
// which cannot be reached from here. It listens on 127.0.0.1 only and answers each GET with the file
// of its folder the path names, or 404.
using System.Net;

namespace StaticFileHost;

/// <summary>Serves the files of a folder of its own on 127.0.0.1.</summary>
public sealed class StaticFileServer : LoopbackHttpServer
{
    /// <summary>The address of the folder's root, ending in a slash.</summary>
    public string Url => Prefix.ToString();

    /// <summary>The folder served; removed on dispose.</summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("static-file-host").FullName;

    protected override async Task HandleAsync(HttpListenerContext context)
    {
        var file = Path.Combine(Root, context.Request.Url!.AbsolutePath.TrimStart('/'));
        if (File.Exists(file))
        {
            var bytes = await File.ReadAllBytesAsync(file);
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
        }
        else
        {
            context.Response.StatusCode = 404;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        Directory.Delete(Root, true);
    }
}
