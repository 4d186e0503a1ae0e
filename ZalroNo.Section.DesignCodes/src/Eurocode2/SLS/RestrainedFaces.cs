using System;
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Carrier for the faces that matter under restrained tension: either a single face whose steel is
/// already sized, or a C2 node — the rank is computed, the steel sizing is not. A dedicated type
/// rather than a <c>Func</c>, so the family compares structurally: an <c>Edit→Refresh</c> that
/// changes nothing yields an equal value, not merely an identical delegate (the C3 rule).
/// </summary>
public abstract record RestrainedFaces {
    /// <summary>
    /// The private constructor means only the nested records can derive, so Resolved and
    /// RankedOnTheRowsK1 are the whole family.
    /// </summary>
    private RestrainedFaces() { }

    /// <summary>The restrained faces' sized steel at the face's own roof.</summary>
    public abstract RestrainedFaceSteel SizedOn(CrackSpacingK1 k1);

    /// <summary>A single face whose steel is already sized — rank-independent.</summary>
    public sealed record Resolved(RestrainedFaceSteel Steel) : RestrainedFaces() {
        /// <summary>
        /// The rank is ignored: the same steel comes back for every k1.
        /// </summary>
        public override RestrainedFaceSteel SizedOn(CrackSpacingK1 k1) => Steel;
    }

    /// <summary>
    /// A node with ties: the rank comes from the node, the steel sizing closes over it — via
    /// <see cref="UniformTensionFace.WithTheLargerCrackSpacing"/> — so a retied node reports its steel.
    /// </summary>
    public sealed record RankedOnTheRowsK1 : RestrainedFaces {
        public ConcreteSection Section { get; init; }
        public CrackSpacingCoefficients Coefficients { get; init; }
        public Func<TensionFace, RestrainedFaceSteel> SteelSizingFace { get; init; }

        /// <summary>
        /// The properties are written out rather than positional, but the parameter order matches
        /// Deconstruct below.
        /// </summary>
        public RankedOnTheRowsK1(ConcreteSection Section, CrackSpacingCoefficients Coefficients,
            Func<TensionFace, RestrainedFaceSteel> SteelSizingFace) {
            this.Section = Section;
            this.Coefficients = Coefficients;
            this.SteelSizingFace = SteelSizingFace;
        }

        public void Deconstruct(out ConcreteSection Section, out CrackSpacingCoefficients Coefficients,
            out Func<TensionFace, RestrainedFaceSteel> SteelSizingFace) {
            Section = this.Section;
            Coefficients = this.Coefficients;
            SteelSizingFace = this.SteelSizingFace;
        }

        /// <summary>
        /// The with-expression copies Coefficients with only K1 replaced. The stored value stays as
        /// built, so each call sizes from the same base with the requested rank.
        /// </summary>
        public override RestrainedFaceSteel SizedOn(CrackSpacingK1 k1) =>
            SteelSizingFace(UniformTensionFace.WithTheLargerCrackSpacing(Section, Coefficients with { K1 = k1 }));
    }
}
