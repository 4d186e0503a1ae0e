/*
 * Builds a minimal DXF text in the test, with a header declaring $INSUNITS, one closed lightweight
 * polyline and two circles, and reads it through the composed section drawing reader. The read
 * options refuse an unstated unit and an open boundary, and the test checks the single region's
 * area, holes and bar centres.
 */
using System.Globalization;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.Tests;

public sealed class SectionImportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("section-core-import").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ADxfSectionIsReadThroughTheSectionDrawingReader()
    {
        // A 300 × 500 mm outline (drawn in millimetres, $INSUNITS 4) on layer CONCRETE, with two 16 mm
        // bars on layer BARS 50 mm in from the bottom corners.
        var dxf = new StringBuilder();
        // Each DXF group is two lines, the code and then the value; the invariant culture keeps
        // numbers written with a dot.
        void Group(int code, object value) => dxf.Append(code).Append('\n').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
        Group(0, "SECTION"); Group(2, "HEADER"); Group(9, "$INSUNITS"); Group(70, 4); Group(0, "ENDSEC");
        Group(0, "SECTION"); Group(2, "ENTITIES");
        // Group 5 is the handle, 8 the layer, 90 the vertex count (4), and 70 set to 1 marks the
        // polyline closed.
        Group(0, "LWPOLYLINE"); Group(5, "A1"); Group(8, "CONCRETE"); Group(90, 4); Group(70, 1);
        foreach (var (x, y) in new[] { (0, 0), (300, 0), (300, 500), (0, 500) })
        {
            Group(10, x); Group(20, y);
        }
        foreach (var (handle, x) in new[] { ("B1", 50), ("B2", 250) })
        {
            // Groups 10, 20 and 30 give the centre, and 40 the radius: 8 mm, a 16 mm bar.
            Group(0, "CIRCLE"); Group(5, handle); Group(8, "BARS"); Group(10, x); Group(20, 50); Group(30, 0); Group(40, 8);
        }
        Group(0, "ENDSEC"); Group(0, "EOF");
        var path = Path.Combine(_dir, "section.dxf");
        File.WriteAllText(path, dxf.ToString());

        using var services = SectionCore.Compose();
        var reader = services.GetRequiredService<ISectionDrawingReader>();
        var drawing = reader.Read(path, new CadReadOptions
        {
            Layers = new CadLayerSelection.EveryLayer(),
            Units = new CadUnitPolicy.RefuseAnUnstatedUnit(),
            Closure = new CadClosurePolicy.RefuseAnOpenBoundary(),
        });

        Assert.Empty(drawing.Rejections);
        var region = Assert.Single(drawing.Regions);
        // 300 × 500 = 150 000 mm².
        Assert.Equal(150_000, region.Outline.EnclosedArea.SquareMillimeters, 6);
        Assert.Empty(region.Holes);
        // Centres are rounded to six places and sorted by X, so the order the reader returns bars
        // in does not matter.
        Assert.Equal(
            [(50.0, 50.0), (250.0, 50.0)],
            region.Bars.Select(b => (Math.Round(b.Centre.X.Millimeters, 6), Math.Round(b.Centre.Y.Millimeters, 6))).OrderBy(c => c.Item1));
    }
}
