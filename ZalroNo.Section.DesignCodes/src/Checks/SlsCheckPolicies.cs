/*
 * Models two closed choices as record hierarchies whose private base constructors allow only the
 * nested cases. One yields an optional allowable crack width for an exposure requirement; the
 * other chooses which limit state to evaluate, with JSON discriminators for serialization.
 */
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

public abstract record ExposureCrackWidthRequirement
{
public sealed record Limit(AllowableCrackWidth WMax) : ExposureCrackWidthRequirement;

public sealed record NoRequirement : ExposureCrackWidthRequirement
{
    private NoRequirement() { }

    public static NoRequirement Instance { get; } = new NoRequirement();
}

public sealed record DecompressionGoverns(
    Eurocode2.Prestress.DecompressionRequirement Requirement) : ExposureCrackWidthRequirement;

private ExposureCrackWidthRequirement() { }

/// <summary>
/// Only Limit carries a width; decompression or no requirement give null.
/// </summary>
public AllowableCrackWidth? Width => this switch
{
    Limit l => l.WMax,
    NoRequirement or DecompressionGoverns => null
};
}

[JsonDerivedType(typeof(PerCode), "perCode")]
[JsonDerivedType(typeof(Pinned), "pinned")]
[JsonDerivedType(typeof(Fallback), "fallback")]
public abstract record EvaluatedCombinationSetting
{
/// <summary>
/// By default the code-prescribed limit state is used unchanged.
/// </summary>
public static readonly EvaluatedCombinationSetting Default = new PerCode();

public sealed record PerCode : EvaluatedCombinationSetting;

public sealed record Pinned(LimitState LimitState) : EvaluatedCombinationSetting;

public sealed record Fallback(LimitState LimitState) : EvaluatedCombinationSetting;

private EvaluatedCombinationSetting() { }

/// <summary>
/// Fallback keeps the code's limit state unless it has no combinations; Fallback(X) with
/// codePrescribedHasCombinations false returns X.
/// </summary>
public LimitState Resolve(
    LimitState codePrescribed,
    bool codePrescribedHasCombinations) => this switch
{
    PerCode => codePrescribed,
    Pinned p => p.LimitState,
    Fallback f => codePrescribedHasCombinations ? codePrescribed : f.LimitState
};
}
