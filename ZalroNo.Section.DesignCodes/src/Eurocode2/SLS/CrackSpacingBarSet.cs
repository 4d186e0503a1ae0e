namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The set of bars or bonded tendons whose spacing governs the crack spacing, with the label used for that spacing
/// and the clause reported when the set holds too few of them.</summary>
public abstract record CrackSpacingBarSet
{
    /// <summary>
    /// Only nested records can derive, so the five sets below are the complete list of sets that
    /// can govern the spacing.
    /// </summary>
    private CrackSpacingBarSet()
    {
    }

    /// <summary>
    /// Report label for the governing spacing: tendon sets read "Tendon spacing", every bar set
    /// "Bar spacing".
    /// </summary>
    internal abstract string SpacingLabel { get; }

    /// <summary>
    /// Text reported in place of a spacing when the set holds fewer than two members, since a
    /// spacing needs a pair.
    /// </summary>
    internal abstract string NoSpacingClause { get; }

    /// <summary>The bars on the tension face.</summary>
    public sealed record TensionFaceRow : CrackSpacingBarSet
    {
        internal override string SpacingLabel => "Bar spacing";

        internal override string NoSpacingClause => "Fewer than two bars on the tension face";
    }

    /// <summary>The bars in the effective tension area $A_{c,eff}$.</summary>
    public sealed record EffectiveTensionBandBars : CrackSpacingBarSet
    {
        internal override string SpacingLabel => "Bar spacing";

        internal override string NoSpacingClause => "Fewer than two bars in the effective tension area $A_{c,eff}$";
    }

    /// <summary>The bonded tendons in the effective tension area $A_{c,eff}$.</summary>
    public sealed record EffectiveTensionBandTendons : CrackSpacingBarSet
    {
        internal override string SpacingLabel => "Tendon spacing";

        internal override string NoSpacingClause => "Fewer than two bonded tendons in the effective tension area $A_{c,eff}$";
    }

    /// <summary>The bars in the tension zone.</summary>
    public sealed record TensionZoneBars : CrackSpacingBarSet
    {
        internal override string SpacingLabel => "Bar spacing";

        internal override string NoSpacingClause => "Fewer than two bars in the tension zone";
    }

    /// <summary>The bonded tendons in the tension zone.</summary>
    public sealed record TensionZoneTendons : CrackSpacingBarSet
    {
        internal override string SpacingLabel => "Tendon spacing";

        internal override string NoSpacingClause => "Fewer than two bonded tendons in the tension zone";
    }
}
