namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public abstract record OverviewColumns
{
    public const double Member = 140;

    public const double Envelope = 118;

    public const double Strip = 104;
    /// Its width when it swallows the rest.
    public const double StripCap = 360;
    public const double Shear = 94;
    public const double EndZone = 94;
    public const double Bending = 94;
    public const double Stresses = 94;
    public const double Fire = 94;
    public const double Detailing = 120;
    public const double Camber = 106;
    public const double Actions = 84;
    public const double Open = 12;

    /// The gap the layout keeps between its rest and the governs text.
    public const double GovernsGap = 24;

    /// The width a governs text is measured against when it runs to the least
    /// width.
    public const double GovernsLeast = 136;

    public const double NarrowMember = 100;
    public const double NarrowFamily = 76;
    public const double NarrowDetailing = 100;
    public const double NarrowCamber = 108;
    public const double NarrowGovernsLeast = 120;

    private OverviewColumns()
    {
    }

    public static double Rest(bool showsFire)
    {
        int families = 4 + (showsFire ? 1 : 0);
        // Without fire this is 140 + 4 × 94 + 120 + 106 + 84 + 12 = 838; fire adds one more 94.
        return Member + families * Bending + Detailing + Camber + Actions + Open;
    }

    /// The least width at which the table is not narrow.
    public static double Least(bool showsFire) => Rest(showsFire) + Envelope + GovernsLeast;

    public static double NarrowLeast(bool showsFire)
    {
        int families = 4 + (showsFire ? 1 : 0);
        return NarrowMember + families * NarrowFamily + NarrowDetailing
            + NarrowCamber + Open + NarrowGovernsLeast;
    }

    /// The column widths the table lays out at, from the width it is given.
    /// NaN is before the first measure pass.
    public static OverviewColumns Fit(double table, double governsText, bool showsFire)
    {
        // NaN fails this comparison, so a table not yet measured gets past it and ends at the
        // AsDrawn test below, not at Narrow.
        if (table < Least(showsFire)) return new Narrow();

        double rest = Rest(showsFire);
        double spare = table - rest - Envelope;
        double room = governsText + GovernsGap;
        if (double.IsNaN(table) || governsText <= 0 || spare <= room) return new AsDrawn();

        // The strip takes what is left after the governs text, at most 256 (StripCap - Strip)
        // more. For example, table 1200, no fire, governs text 150 gives spare 244, room 174,
        // envelope 118 + 70 = 188 and Table 1200.
        double envelope = Envelope + Math.Min(spare - room, StripCap - Strip);
        return new StripTakesTheSpare(room, envelope, rest + room + envelope);
    }

    public sealed record AsDrawn : OverviewColumns;

    public sealed record Narrow : OverviewColumns;

    public sealed record StripTakesTheSpare(double Governs, double EnvelopeWidth, double Table)
        : OverviewColumns
    {
        public double StripWidth => Strip + EnvelopeWidth - Envelope;

        /// <summary>
        /// Once at its cap, Table is less than the given width, and the difference stays unused.
        /// </summary>
        public bool IsAtItsCap => StripWidth >= StripCap;
    }
}
