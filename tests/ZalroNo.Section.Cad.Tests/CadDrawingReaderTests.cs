using System.Globalization;
using System.Text;

namespace ZalroNo.Section.Cad.Tests;

public class CadDrawingReaderTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cad-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static CadReadOptions Options(CadClosurePolicy? closure = null, CadUnitPolicy? units = null) => new()
    {
        Layers = new CadLayerSelection.EveryLayer(),
        Units = units ?? new CadUnitPolicy.RefuseAnUnstatedUnit(),
        Closure = closure ?? new CadClosurePolicy.RefuseAnOpenBoundary(),
    };

    /// <summary>
    /// A 40 × 60 outline on layer CONCRETE with a hole of radius 5 at its middle, and four bars of radius 0.8 on
    /// layer BARS, 5 in from each corner. An open outline given <paramref name="backTo"/> runs on to (0, backTo).
    /// </summary>
    private string Drawing(int insUnits, bool closed = true, double? backTo = null)
    {
        var dxf = new StringBuilder();
        void Group(int code, object value) => dxf.Append(code).Append('\n').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
        void Circle(string handle, string layer, double x, double y, double r)
        {
            Group(0, "CIRCLE"); Group(5, handle); Group(8, layer); Group(10, x); Group(20, y); Group(30, 0); Group(40, r);
        }

        Group(0, "SECTION"); Group(2, "HEADER"); Group(9, "$INSUNITS"); Group(70, insUnits); Group(0, "ENDSEC");
        Group(0, "SECTION"); Group(2, "ENTITIES");
        (double, double)[] corners = backTo is { } y0 ? [(0, 0), (40, 0), (40, 60), (0, 60), (0, y0)] : [(0, 0), (40, 0), (40, 60), (0, 60)];
        Group(0, "LWPOLYLINE"); Group(5, "A1"); Group(8, "CONCRETE"); Group(90, corners.Length); Group(70, closed ? 1 : 0);
        foreach (var (x, y) in corners)
        {
            Group(10, x); Group(20, y);
        }
        Circle("A2", "CONCRETE", 20, 30, 5);
        Circle("B1", "BARS", 5, 5, 0.8);
        Circle("B2", "BARS", 35, 5, 0.8);
        Circle("B3", "BARS", 5, 55, 0.8);
        Circle("B4", "BARS", 35, 55, 0.8);
        Group(0, "ENDSEC"); Group(0, "EOF");

        var path = Path.Combine(_dir, "section.dxf");
        File.WriteAllText(path, dxf.ToString());
        return path;
    }

    [Fact]
    public void AClosedOutlineIsReadWithItsHoleAndBarsInTheDrawingsUnits()
    {
        // $INSUNITS 5: centimetres, so every coordinate is ten times larger in millimetres.
        var drawing = CadDrawingReader.Read(Drawing(insUnits: 5), Options());

        Assert.Equal(CadUnit.Centimetres, Assert.IsType<CadUnitResolution.Declared>(drawing.Unit).Unit);
        Assert.Empty(drawing.Rejections);
        var region = Assert.Single(drawing.Regions);
        // 400 mm × 600 mm.
        Assert.Equal(240_000, region.Outline.EnclosedArea.SquareMillimeters, 6);
        // A circle keeps its own area, π·50² for the hole and π·8² for each bar of 16 mm, 50 mm in from each corner.
        Assert.Equal(Math.PI * 50 * 50, Assert.Single(region.Holes).EnclosedArea.SquareMillimeters, 6);
        Assert.All(region.Bars, bar => Assert.Equal(("BARS", Math.Round(Math.PI * 8 * 8, 6)), (bar.Layer, Math.Round(bar.Ring.EnclosedArea.SquareMillimeters, 6))));
        Assert.Equal(
            [(50.0, 50.0), (350.0, 50.0), (50.0, 550.0), (350.0, 550.0)],
            region.Bars.Select(b => (Math.Round(b.Centre.X.Millimeters, 6), Math.Round(b.Centre.Y.Millimeters, 6))));
        Assert.Equal(["CONCRETE", "BARS"], region.Layers.ToArray());
    }

    [Fact]
    public void AnOpenOutlineIsRefusedAsNotClosing()
    {
        var drawing = CadDrawingReader.Read(Drawing(insUnits: 4, closed: false), Options());

        // Read in millimetres: the free ends are the first corner (0, 0) and the last (0, 60).
        var rejection = Assert.IsType<CadRejection.Traced>(Assert.Single(drawing.Rejections));
        Assert.Equal("LWPOLYLINE A1 on layer CONCRETE", rejection.Entity);
        Assert.Equal("it does not close: 60.0 mm separates (0.0, 0.0) from (0.0, 60.0). Close it in the drawing.", rejection.Reason);
        Assert.False(rejection.TheBoundaryWasStillRead);
        // Nothing bounds the hole circle or the bars any more: each is an outline of its own.
        Assert.Equal(5, drawing.Regions.Length);
        Assert.DoesNotContain(drawing.Regions, r => r.Holes.Length > 0 || r.Bars.Length > 0);
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void ANearlyClosedOutlineIsSnappedShutOnlyWhenThePolicySaysSo(bool snap, int rejections)
    {
        // In centimetres the outline comes back to 0.5 mm short of its first corner; the tolerance for its
        // 721 mm diagonal is 0.72 mm.
        var drawing = CadDrawingReader.Read(Drawing(insUnits: 5, closed: false, backTo: 0.05),
            Options(snap ? new CadClosurePolicy.SnapANearlyClosedBoundary() : null));

        Assert.Equal(rejections, drawing.Rejections.Length);
        Assert.Equal(snap, drawing.Regions.Any(r => r.Closure.RingsClosed == 1 && Math.Abs(r.Closure.LargestGap_mm - 0.5) < 1e-9 && r.Bars.Length == 4));
    }

    [Fact]
    public void AClockwiseBulgeInABlockStretchedAlongXKeepsItsOwnArc()
    {
        // A chord of 10 along x with bulge -0.5 runs clockwise over an arc of radius 6.25 that rises 2.5 above it;
        // the block is placed twice as wide as it is high.
        var dxf = new StringBuilder();
        void Group(int code, object value) => dxf.Append(code).Append('\n').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
        Group(0, "SECTION"); Group(2, "HEADER"); Group(9, "$INSUNITS"); Group(70, 4); Group(0, "ENDSEC");
        Group(0, "SECTION"); Group(2, "BLOCKS"); Group(0, "BLOCK"); Group(2, "SEG"); Group(10, 0); Group(20, 0); Group(30, 0);
        Group(0, "LWPOLYLINE"); Group(5, "A1"); Group(8, "CONCRETE"); Group(90, 2); Group(70, 1);
        Group(10, 0); Group(20, 0); Group(42, -0.5); Group(10, 10); Group(20, 0);
        Group(0, "ENDBLK"); Group(0, "ENDSEC");
        Group(0, "SECTION"); Group(2, "ENTITIES");
        Group(0, "INSERT"); Group(5, "C1"); Group(8, "CONCRETE"); Group(2, "SEG"); Group(10, 0); Group(20, 0); Group(30, 0); Group(41, 2); Group(42, 1);
        Group(0, "ENDSEC"); Group(0, "EOF");
        var path = Path.Combine(_dir, "block.dxf");
        File.WriteAllText(path, dxf.ToString());

        var bounds = Assert.Single(CadDrawingReader.Read(path, Options()).Regions).Outline.Bounds;

        Assert.Equal((0.0, 20.0, 0.0, 2.5), (Math.Round(bounds.MinX.Millimeters, 1), Math.Round(bounds.MaxX.Millimeters, 1),
            Math.Round(bounds.MinY.Millimeters, 1), Math.Round(bounds.MaxY.Millimeters, 1)));
    }

    [Theory]
    [InlineData(6, null, 40_000.0)]
    [InlineData(0, "metres", 40_000.0)]
    [InlineData(0, null, double.NaN)]
    public void TheUnitIsTheDrawingsOwnOrTheCallersWhenTheDrawingStatesNone(int insUnits, string? assumed, double width_mm)
    {
        var units = assumed is null ? null : new CadUnitPolicy.AssumeWhenUnstated(CadUnit.Metres);
        var path = Drawing(insUnits);

        if (double.IsNaN(width_mm))
        {
            Assert.Throws<CadUnitNotStatedException>(() => CadDrawingReader.Read(path, Options(units: units)));
            return;
        }

        // 40 drawing units wide, at 1000 mm a unit.
        Assert.Equal(width_mm, CadDrawingReader.Read(path, Options(units: units)).Regions[0].Outline.Bounds.Width.Millimeters, 6);
    }
}
