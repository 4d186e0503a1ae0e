using System;
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Per-section creep and shrinkage parameters and per-section Auto/Manual choices.
///
/// <para>When <see cref="IsCreepAutoCalculation"/> or <see cref="IsShrinkageAutoCalculation"/> is
/// <see langword="false"/>, the corresponding manual value is used instead.</para>
/// </summary>
public sealed record CreepShrinkageState
{
    /// <summary>
    /// <see langword="true"/> = the creep coefficient is calculated.
    /// <see langword="false"/> = <see cref="ManualCreepCoefficient"/> is used.
    /// </summary>
    public bool IsCreepAutoCalculation { get; init; } = true;

    /// <summary>
    /// <see langword="true"/> = the shrinkage strain is calculated.
    /// <see langword="false"/> = <see cref="ManualShrinkageStrain"/> is used.
    /// </summary>
    public bool IsShrinkageAutoCalculation { get; init; } = true;

    /// <summary>
    /// User-specified creep coefficient used when creep is not auto-calculated. Defaults to 0.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? ManualCreepCoefficient { get; init; } = 0.0d;

    /// <summary>
    /// User-specified shrinkage strain used when shrinkage is not auto-calculated. Defaults to 0.0003.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? ManualShrinkageStrain { get; init; } = 0.0003d;

    /// <summary>
    /// <see langword="true"/> = the creep coefficient was left at its previous default.
    /// </summary>
    public bool CreepLeftAtOldDefault { get; init; } = false;

    /// <summary>
    /// The age at which creep and shrinkage are evaluated.
    /// </summary>
    public CreepEvaluationAge EvaluationAge { get; init; } = CreepEvaluationAge.Default;

    /// <summary>
    /// Concrete age <c>t₀</c> at time of loading, in days. Defaults to <c>28 d</c>.
    /// </summary>
    public double t0_days { get; init; } = 28.0d;

    /// <summary>
    /// Concrete age <c>t_s</c> at start of drying, in days. Defaults to <c>1 d</c>.
    /// </summary>
    public double ts_days { get; init; } = 1.0d;

    /// <summary>
    /// Relative humidity (0..1; 1.0 = 100%). Defaults to 0.5.
    /// </summary>
    public double RH { get; init; } = 0.5;

    /// <summary>
    /// Cement class. Defaults to class N.
    /// </summary>
    public CementClass CementClass { get; init; } = CementClass.Normal;

    /// <summary>
    /// Drying exposure settings.
    /// </summary>
    public DryingExposureSettings DryingExposure { get; init; } = DryingExposureSettings.Default;

    /// <summary>
    /// Initial state — all members at their declared defaults.
    /// </summary>
    public static CreepShrinkageState Empty => new();

    /// <summary>
    /// AnnexB preset — turns both Auto/Manual flags on and clears the manual coefficient and strain.
    /// </summary>
    public static CreepShrinkageState AnnexB => new()
    {
        IsCreepAutoCalculation = true,
        IsShrinkageAutoCalculation = true,
        ManualCreepCoefficient = null,
        ManualShrinkageStrain = null,
    };

    /// <summary>
    /// Returns a copy of <c>this</c> with both auto flags enabled and <see cref="CreepLeftAtOldDefault"/>
    /// cleared; the manual values are kept.
    /// </summary>
    public CreepShrinkageState ByAnnexB() => this with
    {
        IsCreepAutoCalculation = true,
        IsShrinkageAutoCalculation = true,
        CreepLeftAtOldDefault = false,
    };

    /// <summary>Combines all member values into one hash.</summary>
    public int ComputeHash()
    {
        // HashCode is seeded randomly per process, so this value is only comparable within one run
        // of the program, not across runs or once stored in a file.
        HashCode hash = new();
        // The order of the Add calls is part of the result, and reordering them changes every
        // hash. A member added to the record must be added here too, or two states that differ
        // only in it hash alike.
        hash.Add(IsCreepAutoCalculation);
        hash.Add(IsShrinkageAutoCalculation);
        // The manual values are nullable, so null (as in the AnnexB preset) and 0 (as in Empty)
        // are distinct inputs here.
        hash.Add(ManualCreepCoefficient);
        hash.Add(ManualShrinkageStrain);
        hash.Add(CreepLeftAtOldDefault);
        hash.Add(EvaluationAge);
        hash.Add(t0_days);
        hash.Add(ts_days);
        hash.Add(RH);
        hash.Add(CementClass);
        hash.Add(DryingExposure);
        return hash.ToHashCode();
    }
}
