// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.IO;

/// <summary>
/// Reads a DWG drawing. The binary DWG format is not read here: <see cref="Read"/> says so, and a
/// drawing saved as DXF is read by <see cref="DxfReader"/>.
/// </summary>
public sealed class DwgReader : IDisposable
{
    public DwgReader(Stream stream) => ArgumentNullException.ThrowIfNull(stream);

    public CadDocument Read() =>
        throw new NotSupportedException("DWG drawings are not read by this build, only DXF. Save the drawing as DXF.");

    /// <summary>The stream stays open: it belongs to the caller.</summary>
    public void Dispose()
    {
    }
}
