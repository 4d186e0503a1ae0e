using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>
/// Conditions a stage's concrete stress field into the bands the view draws
/// the mesh from, choosing the reported unit and the palette. Stress is shown
/// in megapascals and strain, derived from it through the concrete, in per mille.
/// </summary>
public static class MeshFieldProjection
{
    /// <summary>Pascals in a megapascal; a mesh triangle's stress is read in pascals.</summary>
    private const double PascalsPerMegapascal = 1e+06;

    /// <summary>A per mille is a ratio scaled to thousandths, written ‰.</summary>
    private const double PerMille = 1e+03;

    /// <summary>
    /// Conditions a stage into the stress or strain mesh field, or <c>null</c>
    /// when no field is chosen or there are no triangles to draw.
    /// </summary>
    /// <param name="field">The stage's concrete stress field, read in pascals.</param>
    /// <param name="kind">Which field is shaded and in what unit its scale is read.</param>
    /// <param name="concrete">The concrete of the section, which gives the strain its Young's modulus.</param>
    /// <param name="ct">Checked as the triangles are bucketed, since an imported mesh has many.</param>
    /// <returns>The per-band triangles and the scale that colours them.</returns>
    public static MeshFieldRenderModel? Compute(
        StressAnalysisResult field,
        MeshFieldKind kind,
        Concrete concrete,
        CancellationToken ct = default)
    {
        // This case is handled first because Measure throws for None.
        if (kind == MeshFieldKind.None)
        {
            return null;
        }

        var (symbol, unit, decimals, valueOf, drawsNonConcrete) = Measure(kind, concrete);
        // Strain is read through the concrete's modulus, so it covers only the member triangles.
        // The list is materialised because it is counted, scanned for the scale and walked again
        // for the bands.
        var triangles = (drawsNonConcrete
            ? field.ConcreteStressField.EnumerateFieldTriangles()
            : field.ConcreteStressField.EnumerateMemberFieldTriangles()).ToList();
        // With no triangles there is no range to build a scale from, so no model is returned.
        if (triangles.Count == 0)
        {
            return null;
        }

        // The scale's range is taken from the same converted values that Build will band.
        var scale = MeshFieldScale.For(triangles.Select(t => DrawnRange(t, valueOf)));
        var bands = MeshFieldContours.Build(triangles, scale, valueOf, ct);

        // The grout wording is used only when non-concrete triangles are drawn, so a strain field
        // never carries it.
        return new MeshFieldRenderModel(
            kind,
            bands,
            scale,
            symbol,
            unit,
            decimals,
            scale.Minimum,
            scale.Maximum,
            MeshFieldCopy.BasisNote(field.IsCracked, drawsNonConcrete && field.ConcreteStressField.LeavesCrackedGroutUnshaded));
    }

    /// <summary>
    /// The least and greatest value a triangle is drawn at, read through the
    /// same conversion the band assignment and the contours use, so the scale
    /// is asked about exactly the values that will be coloured and nothing else.
    /// </summary>
    private static (double Minimum, double Maximum) DrawnRange(
        FieldTriangle t, Func<double, double> valueOf)
    {
        // Each corner is converted before the extremes are taken, as Build does, since the
        // conversion need not keep the order of the values in pascals.
        var a = valueOf(t.A.Value);
        var b = valueOf(t.B.Value);
        var c = valueOf(t.C.Value);
        return (Math.Min(a, Math.Min(b, c)), Math.Max(a, Math.Max(b, c)));
    }

    /// <summary>
    /// What each measure is called and how a value is read out of it, so the
    /// places that do so cannot disagree about either.
    /// </summary>
    /// <remarks>
    /// The final tuple member says which triangles are drawn: stress draws
    /// every triangle of the field, strain only the member's triangles.
    /// </remarks>
    private static (
        string Symbol, string Unit, int Decimals, Func<double, double> ValueOf, bool DrawsNonConcrete) Measure(
        MeshFieldKind kind, Concrete concrete) => kind switch
    {
        MeshFieldKind.Stress => (
            "σ",
            "MPa",
            2,
            pascals => pascals / PascalsPerMegapascal,
            DrawsNonConcrete: true),

        MeshFieldKind.Strain => (
            "ε",
            "‰",
            3,
            pascals => StressFieldRules.ConcreteStrainOf(UnitsNet.Pressure.FromPascals(pascals), concrete) * PerMille,
            DrawsNonConcrete: false),

        MeshFieldKind.None => throw new InvalidOperationException(
            "MeshFieldKind.None names no measured quantity and is handled before this point."),
        _ => throw new SwitchExpressionException(kind),
    };
}
