using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member.Statics;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Copy that one deflection step and another share but neither owns: what kind of deflection, and
/// at what place. The sustained and surplus camber sums are different sums, so their derivations
/// say so, and the total is named for the combination whose surplus it lays over the sustained
/// camber.
/// </summary>
internal static class SurplusCopy
{
    /// <summary>
    /// The total deflection under a surplus combination — the sustained camber and that
    /// combination's surplus frequent curvature, laid over each other over the same tributary
    /// lengths.
    /// </summary>
    public static string Total(SurplusCombination combination, string at) =>
        $"Deflection {at} under the {combination.Name}, up positive: the sustained loads and the {combination.Name}'s surplus";

    /// <summary>
    /// The camber under the sustained loads alone, to the sum written out.
    /// </summary>
    public static string Sustained(string at) =>
        "Camber " + at + " under the sustained loads, at the stage's end";

    /// <summary>
    /// The camber under one surplus combination's surplus, to the sum written out; short-term,
    /// the surplus carrying no creep factor.
    /// </summary>
    public static string Surplus(SurplusCombination combination, string at) =>
        $"Camber {at} from the {combination.Name}'s surplus over the sustained loads, short-term";

    /// <summary>
    /// The phrase by which a deflection's place is named — its position along the member.
    /// </summary>
    public static string At(double x_m, TwoSupports supports) => Math.Abs(x_m - (supports.Left_m + supports.Right_m) / 2d) < 1e-9
        ? "at midspan"
        : string.Create(CultureInfo.InvariantCulture, $"at x = {x_m:0.00} m");
}

/// <summary>
/// The camber under the sustained loads together with that under one combination's surplus:
/// a group of load combinations (the structure, hea00137) that strain the member differently
/// share the member's sustained deformation, so that much of the camber is worked once rather than
/// once per combination.
/// </summary>
internal sealed record SurplusCurve
{
    public SurplusCurve(
        SurplusCombination combination,
        ImmutableArray<double> sections_m,
        ImmutableArray<SectionDeformation> sustained,
        ImmutableArray<CalcValue<ReciprocalLength>> surplus,
        TwoSupports supports)
    {
        // The three arrays are indexed by section and read in step, so they must all have the same
        // length. Downward_m pairs them with Zip, which would otherwise drop the extra sections at
        // the tail without any error.
        if (sections_m.Length != sustained.Length || sections_m.Length != surplus.Length)
        {
            throw new ArgumentException(
                $"Each section needs one sustained deformation and one surplus curvature; got {sections_m.Length} sections, {sustained.Length} deformations and {surplus.Length} curvatures.");
        }

        Combination = combination;
        Sections_m = sections_m;
        Sustained = sustained;
        Surplus = surplus;
        Supports = supports;
    }

    public SurplusCombination Combination { get; }

    public ImmutableArray<double> Sections_m { get; }

    public ImmutableArray<SectionDeformation> Sustained { get; }

    public ImmutableArray<CalcValue<ReciprocalLength>> Surplus { get; }

    public TwoSupports Supports { get; }

    /// <summary>
    /// Each section's curvature is the sustained sagging total plus the surplus curvature. These
    /// sums are passed in the same order as Sections_m.
    /// </summary>
    public ImmutableArray<double> Downward_m() =>
        VirtualWork.DownwardDeflection_m(Sections_m,
            ImmutableCollectionsMarshal.AsImmutableArray(Sustained
                .Zip(Surplus, (sustained, surplus) => sustained.Curvature.SaggingTotal_perM + surplus.Value.InverseMeters)
                .ToArray()),
            Supports);

    /// <summary>
    /// The deflection at a named place under the combination: the sustained camber over
    /// the member, and that combination's surplus curvature, short-term.
    /// </summary>
    public DeflectionUnder At(double x_m)
    {
        // The place is "at midspan" only within 1e-9 m of the supports' midpoint. Elsewhere it
        // uses two decimals in the invariant culture, so 3.456 becomes "at x = 3.46 m".
        string place = SurplusCopy.At(x_m, Supports);
        // Both cambers below use these unit-load moments and tributary lengths. Because they are
        // integrated over the same weights, the total can be taken as the plain sum of the two
        // cambers.
        ImmutableArray<double> moments = VirtualWork.UnitLoadMoments_m(Sections_m, Supports, x_m);
        ImmutableArray<double> tributaries = VirtualWork.TributaryLengths_m(Sections_m);
        string variable = Combination.Subscript;

        // The sustained camber integrates each section's sagging-total expression, not a bare
        // number, so the derivation can show where each curvature came from.
        CalcValue<Length> sustained = Camber.Integrated(
            new SymbolDef(@"\delta", "c,qp", true),
            new SymbolDef(@"\kappa", "qp", true),
            SurplusCopy.Sustained(place),
            ImmutableCollectionsMarshal.AsImmutableArray(Sustained.Select(deformation => deformation.Curvature.SaggingTotal).ToArray()),
            moments, tributaries);
        // The surplus camber has no creep factor. Its subscript is the combination's own, so the
        // cambers of different combinations can be told apart.
        CalcValue<Length> surplus = Camber.Integrated(
            new SymbolDef(@"\delta", $"c,\\Delta", true),
            new SymbolDef(@"\Delta\kappa", variable, true),
            SurplusCopy.Surplus(Combination, place),
            ImmutableCollectionsMarshal.AsImmutableArray(Surplus.Select(curvature => curvature.Expr).ToArray()),
            moments, tributaries);
        // The total is built as one step adding the two camber expressions, so the written sum
        // shows both terms. It is expressed in millimetres.
        CalcValue<Length> total = Expr.Step(
            new SymbolDef(@"\delta", "c," + variable, true),
            sustained.Expr + surplus.Expr,
            SurplusCopy.Total(Combination, place),
            UnitConversion.Millimeters).AsCalcValue<Length>();

        return new DeflectionUnder(total, sustained, surplus);
    }
}
