/*
 * Models a cover-check outcome as a closed set of cases: a result covering every item, a result
 * covering all but the strands, or a case with no result.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record CoverReading
{
    /// <summary>
    /// The private constructor lets only the nested records derive from this type, so matching on
    /// the three cases is exhaustive.
    /// </summary>
    private CoverReading() { }

    public sealed record EveryItem(CoverAdequacyResult Result) : CoverReading;
    public sealed record AllButTheStrands(CoverAdequacyResult Result) : CoverReading;

    public sealed record OnlyStrands : CoverReading;
}
