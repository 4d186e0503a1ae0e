using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The pivot of EN 1992-1-1 clause 6.1 under ultimate load: the failure mode the section reaches when the
/// stress it can carry has peaked.
/// </summary>
/// <remarks>
/// Closed to the pivots nested here, so a solver can exhaust the cases.
/// </remarks>
public abstract record UltimatePivot {
    /// <summary>
    /// Private, so only the records nested here can derive, and a subtype declared elsewhere cannot
    /// slip past a switch over the pivots.
    /// </summary>
    private UltimatePivot() { }

    /// <remarks>
    /// 6.1(4a): "the maximum strain in the concrete in compression reaches the appropriate value εcu2 or εcu3 as
    /// given in Table 3.1."
    /// </remarks>
    public sealed record ConcreteCrushing : UltimatePivot {
        /// <remarks>
        /// Singleton: the pivot has no state, so an instance is nothing but an identity.
        /// </remarks>
        public static readonly ConcreteCrushing Instance = new();

        /// <summary>
        /// Private, so Instance stays the only one; having no members, any two would compare equal
        /// anyway.
        /// </summary>
        private ConcreteCrushing() { }
    }

    /// <remarks>
    /// 6.1(4b): "the strain in the tension reinforcement reaches the ultimate strain".
    /// </remarks>
    /// <param name="Branch">
    /// The reinforcement's stress-strain branch, carrying the strain limit that ends the line's rise.
    /// </param>
    /// <param name="DepthFromCompressionFace">
    /// The reinforcement's depth from the compression face.
    /// </param>
    /// <param name="ExtremeFibreStrain">
    /// The strain at the extreme fibre on the line the pivot turns at.
    /// </param>
    public sealed record ReinforcementStrainLimit(
        InclinedTopBranch Branch, Length DepthFromCompressionFace, double ExtremeFibreStrain
    ) : UltimatePivot {
        /// <summary>
        /// The strain limit of the reinforcement's branch.
        /// </summary>
        public double StrainLimit => this.Branch.StrainLimit;
    }

    /// <remarks>
    /// The section wholly in compression.
    /// </remarks>
    /// <param name="Strain">
    /// The strain the line holds at <paramref name="DepthFromCompressionFace" />.
    /// </param>
    /// <param name="DepthFromCompressionFace">
    /// The depth from the compression face the line turns at.
    /// </param>
    /// <param name="ExtremeFibreStrain">
    /// The strain at the extreme fibre on the line the pivot turns at.
    /// </param>
    public sealed record FullyCompressed(double Strain, double DepthFromCompressionFace, double ExtremeFibreStrain)
        : UltimatePivot;
}
