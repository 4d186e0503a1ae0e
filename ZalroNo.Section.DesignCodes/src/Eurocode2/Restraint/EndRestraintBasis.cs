namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>
/// Whether to base the end restraint on the EN 1992-3 equivalent slab or on the CIRIA C766
/// composite deck. EN 1992-3 equation 6.20 predicts no early age restraint; CIRIA C766 equations
/// 4.1 and 4.2 detect the onset of cracking 3 to 4 days after casting.
/// </summary>
public abstract record EndRestraintBasis
{
    /// <summary>
    /// The private constructor means only the nested En and Ciria records can derive from this
    /// type. Code that switches on a basis therefore needs only those two cases. A third basis has
    /// to be added here, and every switch on EndRestraintBasis checked again. Each case also fixes
    /// its Methodology, so the two cannot disagree.
    /// </summary>
    private EndRestraintBasis()
    {
    }

    /// <summary>The methodology this choice states.</summary>
    public abstract RestraintMethodology Methodology { get; }

    /// <summary>
    /// EN 1992-3 §6.1.2.2 equations 6.18–6.20: the equivalent slab, with the NA limiting values
    /// rather than the kf/kE point values.
    /// </summary>
    public sealed record En : EndRestraintBasis
    {
        /// <inheritdoc />
        public override RestraintMethodology Methodology => RestraintMethodology.En1992_3;
    }

    /// <summary>
    /// BCA CIRIA C766 §4.2.1 equations 4.1 and 4.2: two-slab overhanging-flange theory, valid
    /// where the slab thickness doesn't change across the span.
    /// </summary>
    public sealed record Ciria : EndRestraintBasis
    {
        /// <summary>
        /// The strains at the onset of cracking 3 to 4 days after casting, for Eqs. (4.1) and (4.2),
        /// if given.
        /// </summary>
        public required CiriaEndOnset? EarlyAgeOnset { get; init; }

        /// <inheritdoc />
        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;
    }
}

/// <summary>
/// The strains at which the deck connection first cracks at early age, as in CIRIA C766
/// Figure 10: εbgE for CrE in Eq. (4.1), εbgF for Cτu in Eq. (4.2).
/// </summary>
public readonly record struct CiriaEndOnset(double EpsR, double EpsCtu);
