using ZalroNo.Section.Cad;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// Reads a section drawing through the CAD drawing reader.
/// </summary>
public sealed class SectionDrawingReader : ISectionDrawingReader
{
    /// <summary>
    /// Delegates unchanged to the static CAD reader, exposed through the interface.
    /// </summary>
    public CadDrawing Read(string path, CadReadOptions options)
    {
        return CadDrawingReader.Read(path, options);
    }
}
