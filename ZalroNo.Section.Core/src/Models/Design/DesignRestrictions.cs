namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// <para>
/// Declares which part of the building system's space is the designer's to explore, per axis — the
/// task the engine takes in as an input, not an implicit constant it works under.
/// </para>
/// <para>
/// Each reinforcement policy pairs with each geometry policy, so every combination names a section
/// population chosen up front rather than inferred from what the caller fixed.
/// </para>
/// </summary>
public sealed record DesignRestrictions
{
    /// <summary>The reinforcement policy for the longitudinal bars.</summary>
    public required AxisRestriction LongitudinalBars { get; init; }

    /// <summary>The reinforcement policy for the stirrups.</summary>
    public required AxisRestriction Stirrups { get; init; }

    /// <summary>The geometry policy for the section width.</summary>
    public required GeometryAxisRestriction SectionWidth { get; init; }

    /// <summary>The geometry policy for the section height.</summary>
    public required GeometryAxisRestriction SectionHeight { get; init; }

    /// <summary>
    /// Whether either size axis is searched. Only then does the requested ranking apply;
    /// otherwise ranking stays at its steel-only default.
    /// </summary>
    public bool SearchesASizeAxis =>
        this.SectionWidth is GeometryAxisRestriction.Searched
        || this.SectionHeight is GeometryAxisRestriction.Searched;

    /// <summary>
    /// Carries <paramref name="rankBy"/> across when this restriction searches a size axis, otherwise
    /// keeps the steel-only ranking.
    /// </summary>
    public DesignObjective RankedOn(DesignObjective rankBy) =>
        this.SearchesASizeAxis ? rankBy : DesignObjective.MinimumSteelMass;

    /// <summary>Free reinforcement on both axes with the section geometry fixed.</summary>
    public static DesignRestrictions ReinforcementOnly => new DesignRestrictions
    {
        LongitudinalBars = new AxisRestriction.Free(),
        Stirrups = new AxisRestriction.Free(),
        SectionWidth = new GeometryAxisRestriction.Fixed(),
        SectionHeight = new GeometryAxisRestriction.Fixed(),
    };
}
