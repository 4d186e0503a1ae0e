using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// How the tendons are stressed and bonded to the concrete.
/// </summary>
[JsonDerivedType(typeof(PreTensioned), "pre")]
[JsonDerivedType(typeof(PostTensionedBonded), "postBonded")]
[JsonDerivedType(typeof(PostTensionedUnbonded), "postUnbonded")]
public abstract record TendonSystem
{
    /// <summary>Tendons stressed before the concrete is cast.</summary>
    public sealed record PreTensioned : TendonSystem;

    /// <summary>Post-tensioned tendons grouted into ducts.</summary>
    public sealed record PostTensionedBonded(double DuctDiameter_mm) : TendonSystem;

    /// <summary>Post-tensioned tendons that remain unbonded.</summary>
    public sealed record PostTensionedUnbonded(double DuctDiameter_mm) : TendonSystem;
}
