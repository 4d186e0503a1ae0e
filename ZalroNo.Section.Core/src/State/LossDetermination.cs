using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// How a run's elastic and time-dependent prestress losses are obtained.
/// </summary>
[JsonDerivedType(typeof(Computed), "computed")]
[JsonDerivedType(typeof(ManualOverride), "manual")]
public abstract record LossDetermination
{
    /// <summary>Losses computed by the design code.</summary>
    public sealed record Computed : LossDetermination;
    /// <summary>
    /// Supplies both losses directly in MPa, used in place of the losses the design code would
    /// compute.
    /// </summary>
    public sealed record ManualOverride(double ElasticLoss_MPa, double TimeDependentLoss_MPa) : LossDetermination;
}
