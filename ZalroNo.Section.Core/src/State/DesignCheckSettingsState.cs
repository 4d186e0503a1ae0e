using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DesignCodes;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// All design check analysis settings gathered into a single immutable value object.
/// </summary>
public sealed record DesignCheckSettingsState
{
    /// <summary>
    /// Gets the strut incline factor for strut-and-tie shear (cot θ).
    /// </summary>
    public double CotTheta { get; init; } = 2.5;

    /// <summary>
    /// Gets the cot θ_F value for longitudinal reinforcement.
    /// </summary>
    public double CotThetaF { get; init; } = 1.0;

    /// <summary>
    /// Gets whether a shear section whose tension flange is uncracked may be checked
    /// without reinforcement.
    /// </summary>
    public bool AllowUncrackedShear { get; init; }

    /// <summary>
    /// Gets whether the compression from pretensioned transfer may be increased.
    /// </summary>
    public bool AllowPretensionedTransferCompressionIncrease { get; init; }

    /// <summary>
    /// Gets whether the maximum moment or concentrated load region of a hollow core slab is checked.
    /// </summary>
    public bool MaxMomentOrConcentratedLoadRegion { get; init; } = true;

    /// <summary>
    /// Gets whether the longitudinal chords of a predefined hollow core section are checked
    /// for adequacy.
    /// </summary>
    public bool EvaluateLongitudinalChordAdequacy { get; init; }

    /// <summary>Gets the load path identified as failing at the ultimate limit state.</summary>
    public UlsLoadPath UlsFailureLoadPath { get; init; }

    /// <summary>Gets the minimum eccentricity assumption for every compression calculation in the project.</summary>
    /// <remarks>
    /// <see cref="Loads.MinimumEccentricityMode.PerAxis"/> is refused.
    /// </remarks>
    public MinimumEccentricityMode MinimumEccentricityMode
    {
        get;
        // Runs on every assignment through an initializer, a with-expression or System.Text.Json,
        // so a refused mode stops the state from being built. A state that never assigns this
        // property keeps the enum's default without passing through Validated.
        init => field = Validated(value);
    }

    /// <summary>
    /// The IsDefined test comes first so that a number outside the enum, such as one read from a
    /// stored project, gets the readable message. A member added to the enum needs an arm in the
    /// switch. Otherwise it passes IsDefined and ends in a SwitchExpressionException instead.
    /// </summary>
    private static MinimumEccentricityMode Validated(MinimumEccentricityMode mode) =>
        !Enum.IsDefined(mode)
            ? throw new ArgumentException(
                "This project states a minimum eccentricity assumption that is not recognised. Every check of a " +
                "compressed section in it depends on that assumption, so the project cannot be opened.")
            : mode switch
            {
                MinimumEccentricityMode.Resultant or MinimumEccentricityMode.NotApplied => mode,
                MinimumEccentricityMode.PerAxis => throw new ArgumentException(
                    "This project asks for the minimum eccentricity to be applied about each " +
                    "axis separately, which is not calculated. Every check of a compressed " +
                    "section in it depends on that assumption, so the project cannot be opened."),
            };

    /// <summary>
    /// Gets the source of the bond properties of profiled bars.
    /// </summary>
    public ProfiledBarBondSource ProfiledBarBondSource { get; init; }

    /// <summary>
    /// Gets the source of the compression properties of cold-worked steel.
    /// </summary>
    public ColdWorkedCompressionSource ColdWorkedCompressionSource { get; init; }

    /// <summary>Gets how a section cracked beyond mid-depth is treated.</summary>
    public BeyondMidDepthCracking BeyondMidDepthCracking { get; init; }

    /// <summary>Gets where across the section the tensile strain for the crack width is taken.</summary>
    public CrackWidthStrainLevel CrackWidthStrainLevel { get; init; }
        = CrackWidthStrainLevel.Reinforcement;

    /// <summary>Gets the method of taking the shear into the webs of a hollow core slab.</summary>
    public HollowCoreWebShearMethod HollowCoreWebShearMethod { get; init; }

    /// <summary>
    /// Gets the set of design checks that have been deactivated.
    /// </summary>
    public ImmutableSortedSet<DesignCheckType> DeactivatedChecks { get; init; }
        = ImmutableSortedSet.Create<DesignCheckType>();

    /// <summary>Gets the overrides applied to the crack width check.</summary>
    public CheckOverrides CrackWidthOverrides { get; init; } = CheckOverrides.Default;

    /// <summary>Gets the overrides applied to the decompression check.</summary>
    public CheckOverrides DecompressionOverrides { get; init; } = CheckOverrides.Default;

    /// <summary>Gets the overrides applied to the minimum reinforcement check.</summary>
    public CheckOverrides MinReinforcementOverrides { get; init; } = CheckOverrides.Default;

    /// <summary>Gets the restraint condition of the section.</summary>
    public RestraintCondition Restraint { get; init; } = RestraintCondition.Default;

    /// <summary>
    /// Gets whether restraint cracking is checked even where the section is not restrained.
    /// </summary>
    /// <remarks>Ignored once <see cref="Restraint"/> restrains the section.</remarks>
    public bool RestraintCrackWidthOptIn { get; init; }

    /// <summary>Gets whether any check verifies restraint cracking.</summary>
    public bool ChecksRestraintCracking => RestraintCrackWidthOptIn || Restraint is RestraintCondition.Restrained;

    /// <summary>Returns the overrides applied to the named check.</summary>
    public CheckOverrides Overrides(OverridableCheck check) => check switch
    {
        OverridableCheck.CrackWidth => CrackWidthOverrides,
        OverridableCheck.Decompression => DecompressionOverrides,
        OverridableCheck.MinReinforcementCrackControl => MinReinforcementOverrides,
    };

    /// <summary>Returns this state with the named check's overrides replaced.</summary>
    public DesignCheckSettingsState WithOverrides(OverridableCheck check, CheckOverrides value) =>
        check switch
        {
            OverridableCheck.CrackWidth => this with { CrackWidthOverrides = value },
            OverridableCheck.Decompression => this with { DecompressionOverrides = value },
            OverridableCheck.MinReinforcementCrackControl => this with { MinReinforcementOverrides = value },
        };

    /// <summary>
    /// Determines whether the specified design check is activated.
    /// </summary>
    public bool IsCheckActivated(DesignCheckType checkType)
        => !DeactivatedChecks.Contains(checkType);

    /// <summary>
    /// Gets an empty settings collection with default values.
    /// </summary>
    public static DesignCheckSettingsState Empty => new();

    /// <summary>
    /// Determines whether the other state holds the same settings, comparing the deactivated
    /// checks by their contents.
    /// </summary>
    public bool Equals(DesignCheckSettingsState? other) =>
        other is not null
        && CotTheta == other.CotTheta
        && CotThetaF == other.CotThetaF
        && AllowUncrackedShear == other.AllowUncrackedShear
        && AllowPretensionedTransferCompressionIncrease == other.AllowPretensionedTransferCompressionIncrease
        && MaxMomentOrConcentratedLoadRegion == other.MaxMomentOrConcentratedLoadRegion
        && EvaluateLongitudinalChordAdequacy == other.EvaluateLongitudinalChordAdequacy
        && UlsFailureLoadPath == other.UlsFailureLoadPath
        && MinimumEccentricityMode == other.MinimumEccentricityMode
        && ProfiledBarBondSource == other.ProfiledBarBondSource
        && ColdWorkedCompressionSource == other.ColdWorkedCompressionSource
        && BeyondMidDepthCracking == other.BeyondMidDepthCracking
        && CrackWidthStrainLevel == other.CrackWidthStrainLevel
        && HollowCoreWebShearMethod == other.HollowCoreWebShearMethod
        && DeactivatedChecks.SetEquals(other.DeactivatedChecks)
        && CrackWidthOverrides.Equals(other.CrackWidthOverrides)
        && DecompressionOverrides.Equals(other.DecompressionOverrides)
        && MinReinforcementOverrides.Equals(other.MinReinforcementOverrides)
        && RestraintCrackWidthOptIn == other.RestraintCrackWidthOptIn
        && Restraint.Equals(other.Restraint);

    /// <inheritdoc />
    public override int GetHashCode() => ComputeHash();

    /// <summary>
    /// Computes a hash code over all settings, including each deactivated check.
    /// </summary>
    public int ComputeHash()
    {
        // Must stay consistent with Equals: every setting added here is also compared there, so
        // equal states always hash alike. The order of the Add calls changes the value but not
        // that rule. A new setting belongs in both places.
        var hash = new HashCode();
        hash.Add(CotTheta);
        hash.Add(CotThetaF);
        hash.Add(AllowUncrackedShear);
        hash.Add(AllowPretensionedTransferCompressionIncrease);
        hash.Add(MaxMomentOrConcentratedLoadRegion);
        hash.Add(EvaluateLongitudinalChordAdequacy);
        hash.Add(UlsFailureLoadPath);
        hash.Add(MinimumEccentricityMode);
        hash.Add(ProfiledBarBondSource);
        hash.Add(ColdWorkedCompressionSource);
        hash.Add(BeyondMidDepthCracking);
        hash.Add(CrackWidthStrainLevel);
        hash.Add(HollowCoreWebShearMethod);
        // Equals compares the deactivated checks by contents with SetEquals. Adding the set itself
        // would use its reference hash and give two equal states different hashes. Adding each
        // element avoids that, and ImmutableSortedSet enumerates in its comparer's order, so a set
        // built from B then A hashes the same as one built from A then B.
        foreach (var check in DeactivatedChecks)
        {
            hash.Add(check);
        }

        // These rely on CheckOverrides and RestraintCondition hashing consistently with their own
        // Equals, which the Equals above calls.
        hash.Add(CrackWidthOverrides);
        hash.Add(DecompressionOverrides);
        hash.Add(MinReinforcementOverrides);
        hash.Add(RestraintCrackWidthOptIn);
        hash.Add(Restraint);
        return hash.ToHashCode();
    }
}
