/*
 * Holds edge restraint factors as one of two closed variants, one per restraint methodology.
 * System.Text.Json reads and writes the variant by its discriminator when the value is typed as
 * the base record.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using NetTopologySuite.Geometries;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

[JsonDerivedType(typeof(EdgeFactors.EnEdge), typeDiscriminator: "enEdge")]
[JsonDerivedType(typeof(EdgeFactors.CiriaEdge), typeDiscriminator: "ciriaEdge")]
public abstract record EdgeFactors
{
    [JsonIgnore]
    public abstract RestraintMethodology Methodology { get; }

    /// <summary>
    /// Private, so only the nested records can derive from it.
    /// </summary>
    private EdgeFactors()
    {
    }

    public sealed record EnEdge : EdgeFactors
    {
        [JsonIgnore]
        public override RestraintMethodology Methodology => RestraintMethodology.En1992_3;

        /// <summary>
        /// Defaults to 0.5 when omitted at creation or in JSON.
        /// </summary>
        public double R_ax { get; init; } = 0.5;
    }

    public sealed record CiriaEdge : EdgeFactors
    {
        [JsonIgnore]
        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;

        public double? R1 { get; init; }
        public double? R2 { get; init; }
        public double? R3 { get; init; }
        public AggregateSelection? Aggregate { get; init; }
    }
}
