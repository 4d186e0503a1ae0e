using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>A column bar as a fire steel level: its axis distance to the outline's nearest face and its area.</summary>
    private static FireSteelLevel ToSteelLevel(this FireBar bar, ColumnFireOutline outline)
        => new(Length.FromMillimeters(outline.NearestFace(bar.X, bar.Y)), Area.FromSquareMillimeters(bar.Area));

    /// <summary>Whether the fire case compresses the section.</summary>
    private static bool IsSeismic(SectionCheckInput basis, IDesignCase lc) => ForceRegime.Compresses(lc.Forces.N_kN);

    /// <summary>Whether the case's normalised axial force ν_d = N_Ed/(A_c·f_cd) exceeds 0.1 (EN 1998-1 §5.1.2).</summary>
    private static bool ExceedsLowSeismicLimit(SectionCheckInput basis, IDesignCase lc) => Regime(basis, lc) is ForceRegime.Compression;

    /// <summary>Whether the case carries an axial force or a moment for the bending reading to resolve.</summary>
    private static bool ResolvesBending(IDesignCase lc) => !HasNoAxialOrMomentDemand(lc);

    /// <summary>Whether a bar lies in the upper half of the beam outline (y = 0 at the soffit).</summary>
    private static bool InUpperHalf(BeamFireOutline outline, FireBar bar) => bar.Y > outline.H / 2d;

    /// <summary>
    /// The halves of the beam a case puts in tension (true is the upper half): the lower half under sagging, the
    /// upper under hogging; exposed on three sides only the lower half is read. Every arm of the case's floored
    /// actions is weighed, so a reversed minimum eccentricity reads the upper half too.
    /// </summary>
    private static IReadOnlyList<bool> HalvesToRead(SectionCheckInput basis, IDesignCase lc, bool allSides)
    {
        if (!allSides) return [false];
        IEnumerable<double> moments = basis.Section is { } section
            ? UlsDesignActions.For(lc, section, basis.Project.MemberType, basis.Project.MinimumEccentricity).Arms.Select(a => a.Mx.KilonewtonMeters)
            : [lc.Forces.Mx_kNm];
        var halves = moments.Select(m => m < 0d && ForceRegime.Bends(m)).Distinct().OrderBy(upper => upper).ToList();
        return halves.Count == 0 ? [false] : halves;
    }

    /// <summary>Whether a slab layer lies in the lower half of the strip (EN 1992-1-2 §5.3 reads those).</summary>
    private static bool EligibleForFireAxisDistance(FireSteelLevel level, FireOutline.SlabStrip strip)
        => level.A.Millimeters <= strip.Height / 2d;

    /// <summary>Whether the strip carries the fire case: an axial force or a moment acts on it.</summary>
    private static bool Carries(this FireOutline.SlabStrip strip, IDesignCase lc) => ResolvesBending(lc);

    /// <summary>
    /// One kind of steel's axis distance under the case's fire demand: the table distance shifted by the steel's
    /// critical temperature (EN 1992-1-2 §5.2(5)); null where Figure 5.1 gives no critical temperature.
    /// </summary>
    private static FireAxisDistanceResult? Row(IReadOnlyList<FireSteelLevel> levels, FireSteel steel, FireSteelNotation notation,
        StepExpr aTable, double gammaM0, FireBendingDemand demand)
    {
        if (FireAxisDistance.CriticalTemperature(demand, steel, gammaM0,
                "$M_{Ed,fi}/M_{Rd}$ stands for $(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, equal under an unchanged internal lever arm.",
                notation) is not { } critical)
            return null;
        return FireAxisDistance.Check(aTable, new FireAxisAdjustment.ByCriticalTemperature(critical, FireSlabTable.A_R30()), levels, notation);
    }

    /// <summary>Whether the fire case compresses the wall to ν_d > 0.1 at the persistent f_cd (EN 1998-1 §5.1.2).</summary>
    private static bool CompressesWall(SectionCheckInput basis, IDesignCase lc) => Regime(basis, lc) is ForceRegime.Compression;

    /// <summary>
    /// The moment in the wall's own plane: about x for an upright wall (its bending about y is out of plane), about y
    /// for a horizontal one.
    /// </summary>
    private static double InPlaneMoment(IDesignCase lc, bool aboutY) => aboutY ? lc.Forces.Mx_kNm : lc.Forces.My_kNm;

    /// <summary>Whether the case bends the wall in its own plane.</summary>
    private static bool CarriesInPlaneMoment(IDesignCase lc, bool aboutY) => ForceRegime.Bends(InPlaneMoment(lc, aboutY));
}
