/*
 * Models an end restraint factor that is either not known or known with a value, as two
 * discriminator-tagged JSON variants.
 */
using System.Text.Json.Serialization;


namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

[JsonDerivedType(typeof(EndRestraintFactor.Unknown), typeDiscriminator: "unknown")]
[JsonDerivedType(typeof(EndRestraintFactor.Known), typeDiscriminator: "known")]
public abstract record EndRestraintFactor
{
    /// <summary>
    /// Private, so Unknown and Known are the only cases.
    /// </summary>
    private EndRestraintFactor()
    {
    }

    public sealed record Unknown : EndRestraintFactor;

    public sealed record Known : EndRestraintFactor
    {
        public required double R_end { get; init; }
    }
}
