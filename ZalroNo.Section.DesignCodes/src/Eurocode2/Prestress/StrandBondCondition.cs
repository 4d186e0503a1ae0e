using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Bond condition of a strand, which sets the bond-condition coefficient <c>&#x3B7;&#x2081;</c> of Eq 8.15.
/// </summary>
/// <remarks>
/// Figure 8.2 decides, from the section depth and the height of the strand above the member
/// bottom, whether a strand is in the good-bond zone.
/// </remarks>
public abstract record StrandBondCondition
{
    private const string EtaP1ForStrand = "$\\eta_{\\mathrm{p1}} = 3.2$ for strand.";

    internal abstract double Eta1 { get; }
    internal abstract string Explanation { get; }

    /// <summary>
    /// The private constructor closes the hierarchy to the three nested records, so η_1 can only be
    /// 1.0 or 0.7.
    /// </summary>
    private StrandBondCondition()
    {
    }

    /// <summary>
    /// Annotation attached to the bond stress step, or <see langword="null"/> where there is none.
    /// </summary>
    internal virtual string? Citation => null;

    /// <summary>
    /// Figure 8.2 decision from the section depth <paramref name="sectionDepth"/> and the height
    /// <paramref name="heightAboveBottom"/> of the strand above the member bottom.
    /// </summary>
    public static StrandBondCondition FromFigure82(Length sectionDepth, Length heightAboveBottom)
    {
        // The Figure 8.2 thresholds are in millimetres.
        double h = sectionDepth.Millimeters;
        double a = heightAboveBottom.Millimeters;

        // Figure 8.2: for h ≤ 250 mm bond is good throughout; for h ≤ 600 mm compare a with 250;
        // for h > 600 mm the strand must lie at least 300 mm below the top, h − a ≥ 300.
        bool goodBond = h <= 250
            || (h <= 600 && a <= 250)
            || (h > 600 && h - a >= 300);

        // For example, h = 700 and a = 450 leave 250 mm below the top, which is under 300, so the
        // result is Poor. HollowCoreUnit is never returned here and has to be chosen explicitly.
        return goodBond ? new Good() : new Poor();
    }

    /// <summary>
    /// Strand in the good bond zone of Figure 8.2, <c>&#x3B7;&#x2081;</c> = 1.0.
    /// </summary>
    public sealed record Good
        : StrandBondCondition
    {
        internal override double Eta1 => 1.0;
        internal override string Explanation =>
            $"$\\eta_1 = 1.0$: the strand is in the good bond zone of EC2 Figure 8.2. {EtaP1ForStrand}";
    }

    /// <summary>
    /// Extruded or slip-formed hollow core unit, which EN 1168 §4.2.1.2.2 takes as good bond,
    /// <c>&#x3B7;&#x2081;</c> = 1.0.
    /// </summary>
    public sealed record HollowCoreUnit
        : StrandBondCondition
    {
        internal override double Eta1 => 1.0;
        /// <summary>
        /// The EN 1168 reason goes in the annotation rather than the explanation, which carries
        /// only the η_p1 note.
        /// </summary>
        internal override string? Citation =>
            "$\\eta_1 = 1.0$: the unit is taken as extruded or slip-formed, which "
            + "EN 1168 §4.2.1.2.2 gives good bond.";
        internal override string Explanation =>
            EtaP1ForStrand;
    }

    /// <summary>
    /// Low bond zone, <c>&#x3B7;&#x2081;</c> = 0.7.
    /// </summary>
    public sealed record Poor
        : StrandBondCondition
    {
        internal override double Eta1 => 0.7;
        internal override string Explanation =>
            $"$\\eta_1 = 0.7$: the strand is outside the good bond zone of EC2 Figure 8.2. {EtaP1ForStrand}";
    }
}
