// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.IO;

/// <summary>Reads an ASCII DXF drawing.</summary>
public sealed class DxfReader : IDisposable
{
    private readonly Stream _stream;

    public DxfReader(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        _stream = stream;
    }

    /// <summary>
    /// Reads the drawing from the stream's current position. A malformed file throws
    /// <see cref="InvalidDataException"/>; a binary DXF throws <see cref="NotSupportedException"/>.
    /// </summary>
    public CadDocument Read() => new DxfDocumentBuilder(DxfGroups.Read(_stream)).Build();

    /// <summary>The stream stays open: it belongs to the caller.</summary>
    public void Dispose()
    {
    }
}
