using System;
using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Why the loaded results fail the protected design.
/// </summary>
public abstract record FailsOn
{
    /// <summary>
    /// Private, so only the records nested in FailsOn can derive through this constructor, and code
    /// outside cannot add a case this way. A match over FailsOn is written against the four nested
    /// records below: OverLimit, NoEquilibrium, NoBendingResistance and NotChecked.
    /// </summary>
    private FailsOn()
    {
    }

    /// <summary>
    /// A governing design check fails, or a stress resultant needs more of the design than it can supply.
    /// </summary>
    /// <param name="Governing">The single result the section's governing load chain was run against.</param>
    public sealed record OverLimit(DesignCheckResult Governing) : FailsOn;

    /// <summary>
    /// A stress resultant is statically indeterminate in one-dimensional flow.
    /// </summary>
    /// <param name="Sections">How many the member had, which is why equilibrium alone could not settle it.</param>
    /// <param name="OfSections">The count the member's geometry called for.</param>
    /// <param name="Reasons">Why each missing section is indeterminate.</param>
    public sealed record NoEquilibrium(int Sections, int OfSections, ImmutableArray<string> Reasons) : FailsOn;

    /// <summary>
    /// A governing check carries its demand in kNm and is not in the demand's resultant group.
    /// </summary>
    /// <param name="Checks">Those checks.</param>
    public sealed record NoBendingResistance(ImmutableArray<string> Checks) : FailsOn;

    /// <summary>
    /// A governing check could not be evaluated, so the member is checked against less than it needs.
    /// </summary>
    /// <param name="Gaps">Why, per check and per stress resultant.</param>
    public sealed record NotChecked(ImmutableArray<MemberGap> Gaps) : FailsOn
    {
        /// <summary>Rejects an empty record, which would be a member failed without a reason — the absence this type exists to make impossible.</summary>
        /// <exception cref="ArgumentException">When <paramref name="Gaps"/> is empty.</exception>
        public ImmutableArray<MemberGap> Gaps { get; } = Gaps.IsDefaultOrEmpty
            ? throw new ArgumentException("A member that fails on a check that could not be evaluated names at least one.", nameof(Gaps))
            : Gaps;
    }
}
