namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>How EC2 9.5.3 reads a column link zone: whether the link spacing is
/// reduced there, and the note that says so. Closed, so the switch in
/// <see cref="Of"/> stays exhaustive.</summary>
public abstract record ColumnLinkZoneRead
{
    /// <summary>
    /// Private, so only the records nested here can derive; a subtype added elsewhere cannot slip
    /// past the switch in Of.
    /// </summary>
    private ColumnLinkZoneRead() { }

    public abstract bool Reduced { get; }
    public abstract string Note { get; }

    public sealed record ClearOfBoth(bool AnnexReduced) : ColumnLinkZoneRead
    {
        public override bool Reduced => false;
        public override string Note => DetailingNoteCopy.ColumnLinksClearOfBoth(AnnexReduced);
    }

    public sealed record NearBeamOrSlab(bool AnnexReduced) : ColumnLinkZoneRead
    {
        public override bool Reduced => true;
        public override string Note => DetailingNoteCopy.ColumnLinksNearBeamOrSlab(AnnexReduced);
    }

    public sealed record AtLapOfHeavyBars(bool AnnexReduced) : ColumnLinkZoneRead
    {
        /// <summary>
        /// Reached only when the largest bar is over 14 mm: a 16 mm bar lands here, a bar of
        /// exactly 14 mm does not.
        /// </summary>
        public override bool Reduced => true;
        public override string Note => DetailingNoteCopy.ColumnLinksAtLapOfHeavyBars(AnnexReduced);
    }

    public sealed record AtLapOfLightBars : ColumnLinkZoneRead
    {
        /// <summary>
        /// No annex flag here: the note is fixed text and does not vary with it.
        /// </summary>
        public override bool Reduced => false;

        // The lap is not reduced here, and the note says why in its own words:
        // the proviso is that a bar is over 14 mm.
        public override string Note => "At a lap, not reduced by EC2 9.5.3(4): no bar is over 14 mm.";
    }

    /// <summary>A lap zone splits on the largest bar diameter: only bars over 14 mm
    /// reduce the spacing there. <paramref name="annexReduced"/> is passed on to the
    /// note of the zone.</summary>
    public static ColumnLinkZoneRead Of(ColumnLinkZone zone, double maxBarDiameter_mm, bool annexReduced) => zone switch
    {
        ColumnLinkZone.ClearOfBoth   => new ClearOfBoth(annexReduced),
        ColumnLinkZone.NearBeamOrSlab => new NearBeamOrSlab(annexReduced),
        ColumnLinkZone.AtLap => maxBarDiameter_mm > 14 ? new AtLapOfHeavyBars(annexReduced) : new AtLapOfLightBars(),
    };
}
