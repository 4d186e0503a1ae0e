using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

// How the reinforcement bar was formed — decides f_sck. This comes from the product's mill test
// certificate or its standard.
//
// A closed hierarchy: hot-rolled, heat-treated, cold-worked, or not specified by the standard.
[JsonDerivedType(typeof(HotRolled), "hotRolled")]
[JsonDerivedType(typeof(HeatTreated), "heatTreated")]
[JsonDerivedType(typeof(ColdWorked), "coldWorked")]
[JsonDerivedType(typeof(UnspecifiedByStandard), "unspecifiedByStandard")]
public abstract record ReinforcementForming
{
    /// <summary>
    /// All four arguments are evaluated before one is chosen, so pass plain values, not costly
    /// computations.
    /// </summary>
    public abstract T Match<T>(T ifHotRolled, T ifHeatTreated, T ifColdWorked, T ifUnspecified);

    // The forming's reading of a grade for compression. Hot-rolled, heat-treated and unspecified
    // steel compress at their tensile strength. Cold-worked steel takes half its tensile strength,
    // up to its cap, under the origin regulation, and its full tensile strength under EN 1992.
    public abstract ReinforcementCompressiveStrength CompressiveStrength(
        double fyk_MPa,
        ColdWorkedCompressionSource source);

    public sealed record HotRolled : ReinforcementForming
    {
        /// <summary>
        /// A shared default instance. Records compare by value, so a fresh new() equals it.
        /// </summary>
        public static HotRolled Anonymous { get; } = new();

        public override T Match<T>(T ifHotRolled, T ifHeatTreated, T ifColdWorked, T ifUnspecified) => ifHotRolled;

        /// <summary>
        /// Hot-rolled steel is never halved, whichever source is asked for.
        /// </summary>
        public override ReinforcementCompressiveStrength CompressiveStrength(
            double fyk_MPa,
            ColdWorkedCompressionSource source) => ReinforcementCompressiveStrength.Unhalved(fyk_MPa);
    }

    public sealed record HeatTreated : ReinforcementForming
    {
        public static HeatTreated Anonymous { get; } = new();

        public override T Match<T>(T ifHotRolled, T ifHeatTreated, T ifColdWorked, T ifUnspecified) => ifHeatTreated;

        public override ReinforcementCompressiveStrength CompressiveStrength(
            double fyk_MPa,
            ColdWorkedCompressionSource source) => ReinforcementCompressiveStrength.Unhalved(fyk_MPa);
    }

    public sealed record ColdWorked : ReinforcementForming
    {
        // BBK 04 §2.5.2 — the clause a cold-worked bar's compressive strength is halved under.
        public const string Bbk04CompressiveStrengthClause = "BBK 04 §2.5.2";

        // The cap on the halved strength; null when there is none.
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public required double? CompressiveStrengthCap_MPa { get; init; }

        /// <summary>
        /// Copied into HalvedBy and into the step's EurocodeRef when the strength is halved.
        /// </summary>
        public required string CompressiveStrengthClause { get; init; }

        /// <summary>
        /// The default cold-worked forming uses the BBK 04 clause with its 420 MPa cap.
        /// </summary>
        public static ColdWorked Anonymous { get; } = new()
        {
            CompressiveStrengthClause = Bbk04CompressiveStrengthClause,
            CompressiveStrengthCap_MPa = ReinforcementCompressiveStrength.Bbk04Cap_MPa
        };

        public override T Match<T>(T ifHotRolled, T ifHeatTreated, T ifColdWorked, T ifUnspecified) => ifColdWorked;

        /// <summary>
        /// The switch has no default arm, so a source outside the two listed values throws
        /// SwitchExpressionException.
        /// </summary>
        public override ReinforcementCompressiveStrength CompressiveStrength(
            double fyk_MPa,
            ColdWorkedCompressionSource source) =>
            source switch
            {
                ColdWorkedCompressionSource.OriginRegulation =>
                    ReinforcementCompressiveStrength.Halved(
                        fyk_MPa,
                        CompressiveStrengthClause,
                        CompressiveStrengthCap_MPa),
                ColdWorkedCompressionSource.En1992 =>
                    ReinforcementCompressiveStrength.Unhalved(fyk_MPa)
            };
    }

    public sealed record UnspecifiedByStandard : ReinforcementForming
    {
        public static UnspecifiedByStandard Anonymous { get; } = new();

        public override T Match<T>(T ifHotRolled, T ifHeatTreated, T ifColdWorked, T ifUnspecified) =>
            ifUnspecified;

        public override ReinforcementCompressiveStrength CompressiveStrength(
            double fyk_MPa,
            ColdWorkedCompressionSource source) => ReinforcementCompressiveStrength.Unhalved(fyk_MPa);
    }

    /// <summary>
    /// Private, so only the nested records can derive. That keeps the hierarchy closed and the
    /// JsonDerivedType list complete.
    /// </summary>
    private ReinforcementForming()
    {
    }

    /// <summary>
    /// Where the forming was taken from; null leaves it unrecorded.
    /// </summary>
    public string? SourceReference { get; init; }
}
