/*
 * Helpers for the uncracked shear check of a web band between two levels. Crack takes the lowest
 * stress in the band, at the ends or at outline fibres when a stress gradient across the section
 * is given, and reports a crack once it reaches -f_ctd. StripScore rates a level from reduced web
 * width, first moment and stress, and Refine searches that score with golden sections. The
 * remaining helpers find strips and minima, collect levels, flag thin width lines and package a
 * level's values.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

internal static partial class UncrackedShearLevelScan
{
    private const double DraftingResolutionMm = 1.0;
    private const int SamplesPerStrip = 16;
    /// <summary>
    /// Each Refine step shrinks the interval by about 0.618, so for bands under about 3400 m the
    /// 1e-6 mm tolerance ends the loop first.
    /// </summary>
    private const int RefinementSteps = 60;

    public static ShearBandCrack? Crack(
        ShearLevelProfile profile, double lowerMm, double upperMm,
        LevelStressLine stress, AcrossStressGradient? across, double f_ctd)
    {
        // With no strips or an empty or inverted band, no crack is reported.
        if (profile.Strips.Count == 0 || upperMm <= lowerMm) return null;

        // Without a gradient across, a tie between the band ends keeps the lower end; with one,
        // fibre stress is level stress plus across stress, and MinBy yields null when no fibre
        // lies in the band.
        var seam = across is null
            ? stress.At(lowerMm) <= stress.At(upperMm)
                ? (ShearBandCrack)new ShearBandCrack.AcrossTheLevel(lowerMm, stress.At(lowerMm))
                : new ShearBandCrack.AcrossTheLevel(upperMm, stress.At(upperMm))
            : profile.OutlineFibresWithin(lowerMm, upperMm)
                .Select(f => new ShearBandCrack.AtAFibre(
                    f.LevelMm, f.AcrossMm, stress.At(f.LevelMm) + across.At(f.AcrossMm)))
                .MinBy(f => f.StressMPa);
        // E.g. with f_ctd 1.2 and end stresses -0.8 and -1.5, the upper end is chosen and -1.5 ≤
        // -1.2 reports a crack there.
        return seam is not null && seam.StressMPa <= -f_ctd ? seam : null;
    }

    // Web width at the level less k times the duct diameters there, floored at zero.
    internal static double ReducedWidth(LevelDucts? ducts, double widthMm, double sumPhiMm) =>
        ducts is not null && !(sumPhiMm <= 0)
            && DuctWebReduction.EffectiveK(ducts.Config, widthMm.Millimeters()) is { } k
                ? Math.Max(widthMm - k * sumPhiMm, 0)
                : widthMm;

    private static int WithinBand(double[] buffer, int collected, double y,
        double lowerMm, double upperMm)
    {
        // Bounds are inclusive; the caller must size buffer for every value that can be added.
        if (y >= lowerMm && y <= upperMm)
            buffer[collected++] = y;
        return collected;
    }

    private static WebWidthStrip StripHolding(
        IReadOnlyList<WebWidthStrip> strips, double level)
    {
        // Binary search for the first strip whose High is at or above level, which assumes strips
        // sorted by High; a hit is kept only if it holds level, so with [0,100] and [100,250]
        // level 100 goes to the first.
        var lo = 0; var hi = strips.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            if (strips[mid].High < level) lo = mid + 1; else hi = mid;
        }
        if (lo < strips.Count && strips[lo].Low <= level && level <= strips[lo].High
                && (lo == 0 || strips[lo - 1].High < level))
            return strips[lo];
        // For unsorted lists, the first containing strip in list order wins; default means none
        // holds the level.
        for (var i = 0; i < strips.Count; i++)
            if (strips[i].Low <= level && level <= strips[i].High)
                return strips[i];
        return default;
    }

    private static int IndexOfMin(ReadOnlySpan<double> values)
    {
        // A NaN anywhere is returned at once, otherwise ties keep the earliest, so [3, 1, 1] gives
        // 1; an empty span throws.
        if (double.IsNaN(values[0])) return 0;
        var best = 0;
        for (var i = 1; i < values.Length; i++)
        {
            if (values[i] < values[best]) best = i;
            else if (double.IsNaN(values[i])) return i;
        }
        return best;
    }

    // Golden-section search of the score on [lo, hi]; the starting level wins unless beaten.
    private static (double Level, double Score) Refine(
        in StripScore score, double lo, double hi, double y0, double s0)
    {
        const double InvPhi = 0.6180339887498949;
        var bestLevel = y0;
        var bestScore = s0;
        // Probes sit at 38.2% and 61.8% of the interval, e.g. 38.2 and 61.8 on [0, 100]; each step
        // reuses one probe, so only one new score is computed.
        var x1 = hi - InvPhi * (hi - lo);
        var x2 = lo + InvPhi * (hi - lo);
        var f1 = score.At(x1);
        var f2 = score.At(x2);
        for (var i = 0; i < RefinementSteps && hi - lo > 1e-6; i++)
        {
            if (f1 < f2)
            {
                hi = x2;
                x2 = x1; f2 = f1;
                x1 = hi - InvPhi * (hi - lo);
                f1 = score.At(x1);
            }
            else
            {
                lo = x1;
                x1 = x2; f1 = f2;
                x2 = lo + InvPhi * (hi - lo);
                f2 = score.At(x2);
            }
        }
        // Only the final probes challenge s0, and only a strictly lower score replaces it.
        if (f1 < bestScore) { bestScore = f1; bestLevel = x1; }
        if (f2 < bestScore) { bestScore = f2; bestLevel = x2; }
        return (bestLevel, bestScore);
    }

    // A level is a drawn line when every neighbour 1 mm away inside the band is at least twice as wide.
    private static bool IsADrawnLine(ShearLevelProfile profile, double width, double level,
        double lowerMm, double upperMm)
    {
        // Neighbours outside the band are ignored, and with none the level is not a drawn line; a
        // NaN width fails, while width 10 with neighbours 25 and 20 passes.
        var below = level - 1;
        var above = level + 1;
        var anyNeighbour = false;
        if (below >= lowerMm && below <= upperMm)
        {
            anyNeighbour = true;
            if (!(profile.NarrowerWidthAtMm(below) >= 2 * width)) return false;
        }
        if (above >= lowerMm && above <= upperMm)
        {
            anyNeighbour = true;
            if (!(profile.NarrowerWidthAtMm(above) >= 2 * width)) return false;
        }
        return anyNeighbour;
    }

    /// <summary>
    /// Refine takes this by in reference, so the struct is not copied on each call.
    /// </summary>
    private readonly record struct StripScore(
        ShearLevelProfile Profile, WebWidthStrip Strip,
        LevelDucts? Ducts, double SumPhi,
        LevelStressLine Stress, double F_ctd,
        double MinimumFirstMoment, LevelStaging? Staging)
    {
        public double At(double y)
        {
            var width = Strip.WidthAt(y);
            var first = Profile.FirstMomentAboveMm3(y);
            if (width <= 0)
                return double.PositiveInfinity;
            // With f_ctd 1.5 and σ -3 this is 2.25 - 4.5, clamped to 0 so the root stays real.
            var ind = Math.Max(F_ctd * F_ctd + Stress.At(y) * F_ctd, 0);
            if (Staging is { } stage)
            {
                var composite = stage.CompositeFirstMomentMm3(Profile, y, first);
                return composite <= MinimumFirstMoment
                    ? double.PositiveInfinity
                    : stage.Resistance(
                        UncrackedShearLevelScan.ReducedWidth(Ducts, width, SumPhi), first,
                        composite, Math.Sqrt(ind));
            }
            if (first <= MinimumFirstMoment)
                return double.PositiveInfinity;
            // E.g. width 200 mm, no ducts, S 1e6 mm³, f_ctd 1.5, σ 2: ind 5.25, root 2.291, score
            // 4.58e-4.
            return UncrackedShearLevelScan.ReducedWidth(Ducts, width, SumPhi) / first * Math.Sqrt(ind);
        }
    }

    /// <summary>
    /// Duct sum is 0 without ducts and the composite first moment null without staging.
    /// </summary>
    private static UncrackedShearLevel LevelAt(
        ShearLevelProfile profile, LevelDucts? ducts, LevelStressLine stress, double levelMm,
        LevelStaging? staging)
        => new(levelMm, profile.NarrowerWidthAtMm(levelMm),
            ducts?.SumDiameterAt(levelMm) ?? 0,
            profile.FirstMomentAboveMm3(levelMm), stress.At(levelMm),
            staging?.CompositeFirstMomentMm3(profile, levelMm,
                profile.FirstMomentAboveMm3(levelMm)));
}
