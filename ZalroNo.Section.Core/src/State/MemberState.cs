using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// An immutable member view threaded through the Core Store's state.
/// </summary>
/// <remarks>The <see cref="ComputeHash"/> function provides a stable identifier of the member for change-debouncing.</remarks>
/// <param name="SupportCondition">The member's support condition.</param>
/// <param name="BucklingLengthInFire_m">The member's buckling length in fire expressed in meters.</param>
/// <param name="Bracing">The member's lateral bracing.</param>
/// <param name="WallExposure">The member's wall fire exposure.</param>
public sealed record MemberState {
    public static MemberState Empty { get; } = new();

    public SupportCondition? SupportCondition { get; init; }

    public double? BucklingLengthInFire_m {
        get;
        init {
            // The negated test rejects zero, negatives and NaN, since NaN > 0 is false. Null stays
            // allowed and means unset.
            if (value is { } m && !(m > 0)) throw new ArgumentOutOfRangeException(nameof(BucklingLengthInFire_m), value, "A buckling length in fire is positive.");
            field = value;
        }
    }

    public Bracing? Bracing { get; init; }
    public WallFireExposure? WallExposure { get; init; }

    /// <summary>
    /// The HasValue flags keep an unset field apart from one holding its zero value. HashCode is
    /// seeded per process, so compare hashes only within one run.
    /// </summary>
    public int ComputeHash() => HashCode.Combine(SupportCondition.HasValue, SupportCondition,
        BucklingLengthInFire_m.HasValue, BucklingLengthInFire_m,
        Bracing.HasValue, Bracing, WallExposure.HasValue, WallExposure);
}

/// <summary>
/// Shapes added to the enum later fall to a beam. Only values outside the enum throw.
/// </summary>
public static class MemberTypeForShape {
    /// <summary>
    /// Maps a cross-section's shape to the governing member behavior.
    /// </summary>
    /// <remarks>A hollow-core profile is a hollow-core slab and a slab strip a slab; the rectangle and every other shape is a beam. An undefined shape value throws.</remarks>
    public static MemberType Of(SectionShape shape) => shape switch {
        SectionShape.HollowCore => MemberType.HollowCoreSlab,
        SectionShape.SlabStrip => MemberType.Slab,
        _ when Enum.IsDefined(shape) => MemberType.Beam,
        _ => throw new SwitchExpressionException(shape),
    };
}

public static class MemberTypeTransition {
    /// <summary>
    /// Reshapes the workspace for the chosen member behavior.
    /// </summary>
    /// <param name="state">The workspace as the engineer left it.</param>
    /// <param name="target">The member behavior being switched to.</param>
    /// <returns>The reshaped workspace: a behavior that carries only one-way actions zeroes the second moment and the shear in every combination and basic load, and the torque too unless it carries torque; a behavior that does not allow post-tensioning runs the tendons as a pretensioned system. All other values stay in place.</returns>
    public static ApplicationState To(ApplicationState state, MemberType target) {
        // Reselecting the current behavior returns the very same state, so nothing is zeroed or
        // replaced.
        if (state.MemberType == target) return state;
        var switched = state.WithMemberType(target);
        // Zeroed forces and a replaced tendon system are not restored when switching back.
        var reshaped = DesignActions.CarriesOnlyOneWayActions(target)
            ? ZeroOutOfScopeForces(switched, DesignActions.CarriesTorque(target))
            : switched;
        return MemberTypeCapabilities.AllowsPostTensioning(target)
            ? reshaped
            : reshaped with {Prestressing = reshaped.Prestressing with {System = new TendonSystem.PreTensioned()}};
    }

    /// <summary>
    /// For example, My 12, Vx 5, T 3 becomes 0, 0, 3 with keepTorque and 0, 0, 0 without it. Other
    /// fields and the list order stay.
    /// </summary>
    private static ApplicationState ZeroOutOfScopeForces(ApplicationState state, bool keepTorque) =>
        state with {
            LoadCombinations = state.LoadCombinations with {
                Items = state.LoadCombinations.Items
                    .Select(lc => lc with {My_kNm = 0, Vx_kN = 0, T_kNm = keepTorque ? lc.T_kNm : 0})
                    .ToImmutableList()
            },
            BasicLoads = state.BasicLoads with {
                Items = state.BasicLoads.Items
                    .Select(bl => bl with {My_kNm = 0, Vx_kN = 0, T_kNm = keepTorque ? bl.T_kNm : 0})
                    .ToImmutableList()
            },
        };
}
