using System;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Which stress-strain law the concrete is checked against at an ultimate pivot.
/// </summary>
/// <remarks>
/// Closed, like the <see cref="UltimatePivot" /> family.
/// </remarks>
public abstract record UltimateConcreteLaw {
    /// <returns>
    /// The profile the concrete is checked against at <paramref name="pivot" />, given the section's
    /// <paramref name="ultimate" /> profile.
    /// </returns>
    public abstract StressStrainProfile For(UltimatePivot pivot, StressStrainProfile ultimate);

    /// <summary>
    /// The section's own <paramref name="ultimate" /> profile for concrete crushing and for a section wholly in
    /// compression; for reinforcement at its strain limit, the parabola-rectangle beneath a rectangular stress block.
    /// </summary>
    public sealed record SectionsOwn : UltimateConcreteLaw {
        /// <remarks>
        /// Singleton, since it carries nothing of its own.
        /// </remarks>
        public static readonly SectionsOwn Instance = new();

        private SectionsOwn() { }

        /// <summary>
        /// There is no discard arm, so a null pivot matches none of the type patterns and throws
        /// SwitchExpressionException.
        /// </summary>
        public override StressStrainProfile For(UltimatePivot pivot, StressStrainProfile ultimate) => pivot switch {
            UltimatePivot.ConcreteCrushing or UltimatePivot.FullyCompressed => ultimate,
            UltimatePivot.ReinforcementStrainLimit => ParabolaRectangleOf(ultimate),
        };
    }

    /// <summary>
    /// The parabola-rectangle beneath a rectangular stress block, whatever the pivot.
    /// </summary>
    public sealed record ParabolaRectangleToUltimate : UltimateConcreteLaw {
        /// <remarks>
        /// Singleton, since it carries nothing of its own, as <see cref="SectionsOwn" /> does not.
        /// </remarks>
        public static readonly ParabolaRectangleToUltimate Instance = new();

        private ParabolaRectangleToUltimate() { }

        /// <summary>
        /// The pivot is never read, so a null pivot passes here where SectionsOwn would throw.
        /// </summary>
        public override StressStrainProfile For(UltimatePivot pivot, StressStrainProfile ultimate)
            => ParabolaRectangleOf(ultimate);
    }

    /// <summary>
    /// Private, so the two laws nested here are the only ones.
    /// </summary>
    private UltimateConcreteLaw() { }

    /// <summary>
    /// A rectangular stress block's parabola-rectangle short of the ultimate strain; any other profile as it is.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The rectangular stress block has no parabola-rectangle beneath it.
    /// </exception>
    private static StressStrainProfile ParabolaRectangleOf(StressStrainProfile ultimate) {
        // This matches only a block whose Eurocode2 is non-null. It must stay ahead of the bare
        // type test below, or every block would throw.
        if (ultimate is RectangularStressBlock { Eurocode2: { } eurocode2 }) {
            return eurocode2.ShortOfUltimate;
        }

        if (ultimate is RectangularStressBlock) {
            throw new InvalidOperationException(
                "This stress block has no parabola-rectangle for a compression face short of ε_cu3, which "
                + "bars with a strain limit leave it at. Use the horizontal top branch for the bars, or the "
                + "parabola-rectangle for the concrete."
            );
        }

        // Any other profile comes back unchanged. A null one does too, since no pattern above
        // matches null.
        return ultimate;
    }
}
