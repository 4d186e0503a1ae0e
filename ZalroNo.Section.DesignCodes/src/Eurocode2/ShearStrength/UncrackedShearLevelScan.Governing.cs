using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

internal static partial class UncrackedShearLevelScan
{
    /// <summary>
    /// The level of the band [<paramref name="lowerMm"/>, <paramref name="upperMm"/>] with the lowest uncracked
    /// shear resistance: each strip sampled at its edges and between, the web's own governing level beside them,
    /// drawn lines left out, and the weakest sample refined within its strip. Null where no level can govern.
    /// </summary>
    public static UncrackedShearLevel? Governing(
        ShearLevelProfile profile, double lowerMm, double upperMm, LevelDucts? ducts,
        LevelStressLine stress, double f_ctd, double governingWebLevelMm, LevelStaging? staging)
    {
        if (profile.Strips.Count == 0 || upperMm <= lowerMm) return null;

        var buffer = new double[profile.Strips.Count * (SamplesPerStrip + 1) + 1];
        var collected = WithinBand(buffer, 0, governingWebLevelMm, lowerMm, upperMm);
        foreach (var strip in profile.Strips)
            for (var i = 0; i <= SamplesPerStrip; i++)
                collected = WithinBand(buffer, collected, strip.Low + (strip.High - strip.Low) * i / SamplesPerStrip, lowerMm, upperMm);
        if (collected == 0) return null;

        var scores = new double[collected];
        for (var i = 0; i < collected; i++)
        {
            var level = buffer[i];
            var strip = StripHolding(profile.Strips, level);
            scores[i] = IsADrawnLine(profile, strip.WidthAt(level), level, lowerMm, upperMm)
                ? double.PositiveInfinity
                : Score(strip, level).At(level);
        }

        var best = IndexOfMin(scores.AsSpan(0, collected));
        if (double.IsPositiveInfinity(scores[best])) return null;

        // The weakest sample is refined within its strip, inside the band, to the drafting resolution.
        var bestLevel = buffer[best];
        var holding = StripHolding(profile.Strips, bestLevel);
        var lo = System.Math.Max(holding.Low, lowerMm);
        var hi = System.Math.Min(holding.High, upperMm);
        if (hi - lo > DraftingResolutionMm)
            bestLevel = Refine(Score(holding, bestLevel), lo, hi, bestLevel, scores[best]).Level;
        return LevelAt(profile, ducts, stress, bestLevel, staging);

        StripScore Score(WebWidthStrip strip, double level) => new(profile, strip, ducts,
            ducts?.SumDiameterAt(level) ?? 0, stress, f_ctd, 0d, staging);
    }
}
