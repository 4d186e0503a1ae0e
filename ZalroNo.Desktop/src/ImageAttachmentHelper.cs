/*
 * Turns raw image bytes into attachments ready for upload. TryDetectImageMime identifies the
 * format from the leading signature bytes. PrepareImageForUpload passes inputs of 1 MiB or less
 * through unchanged with their detected type, and decodes, shrinks and re-encodes larger ones as
 * PNG. CaptureClipboardImage reads the clipboard image and returns it as PNG bytes, a form
 * PrepareImageForUpload accepts.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalroNo.Desktop;

public static class ImageAttachmentHelper
{
    private const long DownscaleThresholdBytes = 1_048_576; // 1 MiB
    private const int MaxLongEdgePixels = 2560;

    public const string PngMime = "image/png";
    public const string JpegMime = "image/jpeg";
    public const string GifMime = "image/gif";
    public const string BmpMime = "image/bmp";
    public const string WebpMime = "image/webp";

    /// <summary>
    /// OriginalSizeBytes is null when the source bytes are passed through unchanged, and holds the
    /// source length when they were re-encoded.
    /// </summary>
    public readonly record struct PreparedImage(byte[] Bytes, string FileName, string MimeType, long? OriginalSizeBytes);

    public static bool TryDetectImageMime(ReadOnlySpan<byte> bytes, out string mime)
    {
        mime = "";
        // Twelve bytes is the shortest input that every check below can index, since the WebP test
        // reads offsets 8 through 11; shorter input reports no match.
        if (bytes.Length < 12) return false;

        if (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
        {
            mime = PngMime;
            return true;
        }

        if (bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF)
        {
            mime = JpegMime;
            return true;
        }

        if (bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x38)
        {
            mime = GifMime;
            return true;
        }

        if (bytes[0] == 0x42 && bytes[1] == 0x4D)
        {
            mime = BmpMime;
            return true;
        }

        // WebP needs two markers: the container header in the first four bytes and the format tag
        // at offsets 8 to 11, skipping the size field between them.
        if (bytes[0] == 0x52 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x46
            && bytes[8] == 0x57 && bytes[9] == 0x45 && bytes[10] == 0x42 && bytes[11] == 0x50)
        {
            mime = WebpMime;
            return true;
        }

        return false;
    }

    public static PreparedImage PrepareImageForUpload(byte[] source, string originalFileName)
    {
        if (source.Length <= DownscaleThresholdBytes)
        {
            // Bytes with an unrecognised format are still labelled PNG rather than rejected.
            var detected = TryDetectImageMime(source, out var m) ? m : PngMime;
            return new PreparedImage(source, originalFileName, detected, OriginalSizeBytes: null);
        }

        using var input = new MemoryStream(source, writable: false);
        var decoder = BitmapDecoder.Create(
            input,
            BitmapCreateOptions.PreservePixelFormat,
            BitmapCacheOption.OnLoad);
        // Only the first frame is kept, so a multi-frame source such as an animated GIF becomes a
        // single still image.
        var frame = decoder.Frames[0];

        var longEdge = Math.Max(frame.PixelWidth, frame.PixelHeight);
        BitmapSource target = frame;
        // One factor is applied to both axes, so the aspect ratio is kept: a 5120x3000 frame gets
        // 2560/5120 = 0.5 and becomes 2560x1500. Frames at or under the limit are re-encoded at
        // their own size.
        if (longEdge > MaxLongEdgePixels)
        {
            var scale = MaxLongEdgePixels / (double)longEdge;
            target = new TransformedBitmap(frame, new System.Windows.Media.ScaleTransform(scale, scale));
        }

        // Every image over the byte threshold is re-encoded as PNG whatever its input format, so
        // the file name and MIME type are switched to match.
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(target));

        using var output = new MemoryStream();
        encoder.Save(output);
        var bytes = output.ToArray();
        var fileName = EnsurePngExtension(originalFileName);

        return new PreparedImage(bytes, fileName, PngMime, OriginalSizeBytes: source.Length);
    }

    public static byte[]? CaptureClipboardImage()
    {
        // WPF clipboard calls must run on an STA thread.
        if (!Clipboard.ContainsImage()) return null;

        var source = Clipboard.GetImage();
        if (source is null) return null;

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    private static string EnsurePngExtension(string fileName)
    {
        // A blank name falls back to a fixed one; otherwise only the extension changes, so
        // photo.jpg becomes photo.png while shot.PNG stays as it is.
        if (string.IsNullOrWhiteSpace(fileName)) return "image.png";
        return string.Equals(Path.GetExtension(fileName), ".png", StringComparison.OrdinalIgnoreCase)
            ? fileName
            : Path.ChangeExtension(fileName, ".png");
    }
}
