/*
 * Holds end restraint factors as one of two closed variants, one per restraint methodology,
 * serialized polymorphically by discriminator. Only the CIRIA variant carries data.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using NetTopologySuite.Geometries;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

[JsonDerivedType(typeof(EndFactors.EnEnd), typeDiscriminator: "enEnd")]
[JsonDerivedType(typeof(EndFactors.CiriaEnd), typeDiscriminator: "ciriaEnd")]
public abstract record EndFactors
{
    /// <summary>
    /// Left out of JSON because the discriminator already implies it.
    /// </summary>
    [JsonIgnore]
    public abstract RestraintMethodology Methodology { get; }

    private EndFactors()
    {
    }

    public sealed record EnEnd : EndFactors
    {
        [JsonIgnore]
        public override RestraintMethodology Methodology => RestraintMethodology.En1992_3;
    }

    public sealed record CiriaEnd : EndFactors
    {
        [JsonIgnore]
        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;

        /// <summary>
        /// Defaults to Unknown rather than null when omitted at creation or in JSON.
        /// </summary>
        public EndRestraintFactor Restraint { get; init; } = new EndRestraintFactor.Unknown();
        public AggregateSelection? Aggregate { get; init; }
    }
}
