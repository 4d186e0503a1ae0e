/*
 * Reads a drawing file, using the given options, into a CadDrawing.
 */
using ZalroNo.Section.Cad;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>Reads a section drawing.</summary>
public interface ISectionDrawingReader {
    CadDrawing Read(string path, CadReadOptions options);
}
