namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>Why a closed torsion cage could not be shared out by stiffness. Each case supplies the
/// text printed in place of the stiffness-share fraction; the wording lives in
/// <c>TorsionLinksCopy</c>.</summary>
public abstract record CageRefusal
{
    /// <summary>
    /// The private constructor limits refusals to the two nested cases, so each refusal supplies
    /// its own annotation text.
    /// </summary>
    private CageRefusal() { }

    /// <summary>The text printed where the sub-section's stiffness share would otherwise appear.</summary>
    public abstract string StiffnessShareAnnotation(TorsionClauses clauses);

    /// <summary>The cage is wider than every rectangle it crosses, so no planar model represents it.</summary>
    public sealed record WiderThanEveryRectangleItCrosses : CageRefusal
    {
        /// <summary>
        /// The wording comes from TorsionLinksCopy, which receives the clause set in use.
        /// </summary>
        public override string StiffnessShareAnnotation(TorsionClauses clauses) =>
            TorsionLinksCopy.StiffnessShareCageWiderThanEveryRectangle(clauses);
    }

    /// <summary>The cage encloses several rectangles equally, so no single sub-section may be
    /// singled out to carry its stiffness.</summary>
    public sealed record EnclosesSeveralRectanglesEqually : CageRefusal
    {
        public override string StiffnessShareAnnotation(TorsionClauses clauses) =>
            TorsionLinksCopy.StiffnessShareCageEnclosesSeveralRectanglesEqually(clauses);
    }
}
