using System.Globalization;
using System.Net;
using System.Net.Http.Headers;

using Microsoft.Extensions.Logging;

using Velopack.Sources;

namespace ZalroNo.Update;

/// <summary>
/// The update host's file downloader, kept so an interrupted download can be resumed.
/// </summary>
/// <remarks>
/// <para>
/// The download is spooled to a <c>.part</c> file in a <c>resume</c> folder beside the target and
/// moved into place only once every byte the response promised has arrived. Progress is reported
/// while the transfer runs.
/// </para>
/// <para>
/// A partial is reused only when a receipt beside it names the same URL, the file has bytes in it,
/// and the receipt holds a validator that can be sent back as <c>If-Range</c>; a <c>206</c> is only
/// accepted when its range begins exactly where the carried bytes end.
/// A carried file is left in place when the transfer fails only when the response promised a
/// length and a strong validator, because without those no later attempt could resume from it.
/// </para>
/// </remarks>
internal sealed class ResumingFileDownloader : HttpClientFileDownloader
{
    private const int BufferSize = 80 * 1024;
    private const string CarryFolder = "resume";

    private readonly HttpMessageHandler? _handler;
    private readonly ILogger? _logger;

    internal ResumingFileDownloader(HttpMessageHandler? handler = null, ILogger? logger = null)
    {
        _handler = handler;
        _logger = logger;
    }

    public override async Task DownloadFile(
        string url,
        string targetFile,
        Action<int> progress,
        IDictionary<string, string> headers,
        double timeout,
        CancellationToken cancelToken = default)
    {
        var target = Path.GetFullPath(targetFile);
        var directory = Path.GetDirectoryName(target)!;
        var carried = Path.Combine(directory, CarryFolder, Path.GetFileName(target) + ".part");
        var receipt = carried + ".meta";

        // A partial is carried over only when its receipt names this exact URL and holds a
        // validator that can be sent back. Otherwise the request asks for the whole package.
        var head = HeadAlreadyOnDisk(carried, receipt, url);

        using var client = CreateHttpClient(headers, timeout);
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (head is not null)
        {
            // This is an open-ended range from the first missing byte. If-Range makes a host whose
            // package has changed answer 200 with the full body instead of a range that would not
            // fit.
            request.Headers.Range = new(head.Length, null);
            request.Headers.IfRange = head.Condition;
        }

        using var response = await client
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancelToken)
            .ConfigureAwait(false);

        // A 416 means the carried bytes cannot be continued. They are dropped so the next attempt
        // starts from zero rather than repeating the same refusal.
        if (head is not null && response.StatusCode is HttpStatusCode.RequestedRangeNotSatisfiable)
        {
            Discard(carried, receipt);
            throw new IOException($"The host refused to resume '{url}' from byte {head.Length}.");
        }

        response.EnsureSuccessStatusCode();

        long start;
        long total;
        try
        {
            (start, total) = ContinuationOf(response, head, url);
        }
        catch
        {
            // A 206 that does not start where the partial ends would corrupt it, so the carried
            // bytes and the receipt go with it.
            Discard(carried, receipt);
            throw;
        }

        // On a continuation the carried bytes belong to the receipt's validator. After a full 200
        // they belong to the new response's validator.
        var validator = start > 0 ? head!.Validator : ValidatorOf(response);
        // Resuming needs both a validator to send back and a known length to check completion. A
        // missing Content-Length gives a total of 0.
        var resumable = validator is not null && total > 0;
        if (!resumable && _logger is not null)
        {
            _logger.LogInformation(
                "'{Url}' cannot be resumed if this attempt drops - {Reason}.",
                url,
                total <= 0
                    ? "the response carried no Content-Length"
                    : "the response carried no strong validator");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(carried)!);
        // Leftovers from other packages in the resume folder are removed, keeping only this
        // download's partial and receipt.
        SweepPackagesTheFeedMovedOnFrom(carried, receipt);

        // Start 0 covers both a fresh download and a 200 returned after If-Range. Either way the
        // old bytes are stale.
        if (start is 0)
        {
            DeleteIfPresent(carried);
        }

        if (resumable)
        {
            // The receipt is written before any bytes arrive, so a transfer cut off midway can
            // still be matched next time. It is always URL then validator, the two-line shape
            // HeadAlreadyOnDisk requires.
            File.WriteAllLines(receipt, [url, validator!]);
        }
        else
        {
            DeleteIfPresent(receipt);
        }

        // This is -1 when the total is unknown, so no intermediate percentages are reported and
        // only the final 100 arrives. Resuming 500 of 2000 bytes reports 25 first.
        var reported = PercentOf(start, total);
        progress(reported);

        try
        {
            var downloaded = start;

            await using (var file = new FileStream(
                carried,
                start > 0 ? FileMode.Append : FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                BufferSize,
                useAsync: true))
            await using (var body = await response.Content.ReadAsStreamAsync(cancelToken).ConfigureAwait(false))
            {
                var buffer = new byte[BufferSize];
                int read;
                while ((read = await body.ReadAsync(buffer, cancelToken).ConfigureAwait(false)) > 0)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read), cancelToken).ConfigureAwait(false);
                    downloaded += read;

                    var percent = PercentOf(downloaded, total);
                    // Only rising percentages are reported, so the callback fires at most once per
                    // percent.
                    if (percent > reported)
                    {
                        reported = percent;
                        progress(percent);
                    }
                }
            }

            // A body shorter or longer than promised is rejected. With an unknown total the check
            // is skipped.
            if (total > 0 && downloaded != total)
            {
                throw new IOException($"'{url}' delivered {downloaded} of the {total} bytes it promised.");
            }

            try
            {
                // The package is complete here, so a failed move drops the partial rather than
                // keeping it for resumption.
                File.Move(carried, target, overwrite: true);
            }
            catch
            {
                Discard(carried, receipt);
                throw;
            }

            DeleteIfPresent(receipt);
            progress(100);
        }
        catch
        {
            // A resumable partial and its receipt survive failure and cancellation for the next
            // attempt. Anything else cannot be continued and is removed.
            if (!resumable)
            {
                Discard(carried, receipt);
            }

            throw;
        }
    }

    protected override HttpClient CreateHttpClient(IDictionary<string, string> headers, double timeout)
    {
        if (_handler is null)
        {
            return base.CreateHttpClient(headers, timeout);
        }

        // The injected handler is not disposed along with the client created for each download.
        // The timeout is taken in minutes.
        var client = new HttpClient(_handler, disposeHandler: false)
        {
            Timeout = TimeSpan.FromMinutes(timeout),
        };
        client.DefaultRequestHeaders.UserAgent.Add(HttpClientFileDownloader.UserAgent);
        // Null headers are treated as none.
        foreach (var header in headers ?? new Dictionary<string, string>())
        {
            client.DefaultRequestHeaders.Add(header.Key, header.Value);
        }

        return client;
    }

    /// <summary>
    /// Where the response picked up and how long the whole package is.
    /// </summary>
    /// <remarks>
    /// A <c>206</c> counts as a continuation only when its <c>Content-Range</c> begins exactly
    /// where the carried bytes end; anything else would leave a hole or an overlap inside the
    /// package.
    /// </remarks>
    private static (long Start, long Total) ContinuationOf(
        HttpResponseMessage response,
        Head? head,
        string url) =>
        response.StatusCode switch
        {
            HttpStatusCode.PartialContent when head is { Length: var offset } &&
                response.Content.Headers.ContentRange
                    is { From: { } from, Length: { } length } &&
                from == offset
                    => (offset, length),

            HttpStatusCode.PartialContent
                => throw new IOException(
                    $"The host answered '{url}' with a range this download did not ask for."),

            _ => (0, response.Content.Headers.ContentLength ?? 0),
        };

    /// <summary>
    /// A partial already on disk, but only when the receipt left next to it names this URL and a
    /// validator that can be sent back as the condition for continuing.
    /// </summary>
    private static Head? HeadAlreadyOnDisk(string carried, string receipt, string url)
    {
        if (!File.Exists(carried) || !File.Exists(receipt))
        {
            return null;
        }

        var length = new FileInfo(carried).Length;
        // An empty partial has nothing worth resuming.
        if (length <= 0)
        {
            return null;
        }

        var lines = File.ReadAllLines(receipt);
        // This requires exactly two lines and an ordinal match on the URL, so a receipt for a
        // different package is ignored.
        if (lines.Length != 2 || !string.Equals(lines[0], url, StringComparison.Ordinal))
        {
            return null;
        }

        var condition = ConditionOn(lines[1]);
        return condition is null ? null : new Head(length, lines[1], condition);
    }

    /// <summary>
    /// The strong entity tag the host attached, falling back to the <c>Last-Modified</c> date
    /// written in the invariant RFC 1123 format.
    /// </summary>
    private static string? ValidatorOf(HttpResponseMessage response)
    {
        // A weak tag is skipped because If-Range only accepts strong validators. Tag keeps its
        // quotes, so ConditionOn can parse it back.
        if (response.Headers.ETag is { IsWeak: false, Tag.Length: > 0 } etag)
        {
            return etag.Tag;
        }

        // "R" produces the RFC 1123 form, which DateTimeOffset.TryParse reads back with the
        // invariant culture.
        return response.Content.Headers.LastModified is { } date
            ? date.ToString("R", CultureInfo.InvariantCulture)
            : null;
    }

    /// <summary>
    /// The condition that reads back whatever the receipt saved, or <c>null</c> when the saved
    /// text is neither a strong entity tag nor a date.
    /// </summary>
    private static RangeConditionHeaderValue? ConditionOn(string validator)
    {
        if (EntityTagHeaderValue.TryParse(validator, out var etag) && !etag.IsWeak)
        {
            return new(etag);
        }

        if (DateTimeOffset.TryParse(validator, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date))
        {
            return new(date);
        }

        return null;
    }

    /// <summary>
    /// For example, 1536 of 2048 bytes gives 75. The result is capped at 100 and is -1 when the
    /// total is unknown.
    /// </summary>
    private static int PercentOf(long have, long total) =>
        total <= 0 ? -1 : (int)Math.Min(100L, have * 100 / total);

    /// <summary>
    /// Removes every file in the carry folder other than this download's partial and receipt.
    /// </summary>
    private static void SweepPackagesTheFeedMovedOnFrom(string carried, string receipt)
    {
        // The listing is copied before deleting so the enumeration is not changed under it.
        foreach (var orphan in Directory.EnumerateFiles(Path.GetDirectoryName(carried)!).ToList())
        {
            if (!orphan.Equals(carried, StringComparison.OrdinalIgnoreCase) &&
                !orphan.Equals(receipt, StringComparison.OrdinalIgnoreCase))
            {
                DeleteIfPresent(orphan);
            }
        }
    }

    private static void Discard(string carried, string receipt)
    {
        DeleteIfPresent(carried);
        DeleteIfPresent(receipt);
    }

    private static void DeleteIfPresent(string path)
    {
        try
        {
            // A missing file does not throw here.
            File.Delete(path);
        }
        // A file that is in use or not accessible is left where it is.
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Bytes already on disk and the condition under which the host will continue rather than
    /// restart.
    /// </summary>
    private sealed record Head(long Length, string Validator, RangeConditionHeaderValue Condition);
}
