using System.Collections.Immutable;

using WpfPoint = System.Windows.Point;

using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The copy the interaction surface's capacity boundary card reads out, held
/// here so the wording sits in one place per fact.
/// </summary>
public static class EnvelopeHoverCardCopy {
    /// <summary>
    /// The card heading. The values below are readings shown in place of a figure.
    /// </summary>
    public const string Heading = "Capacity boundary";

    /// <summary>The neutral axis depth the card reads a section without one at: fully compressed.</summary>
    public const string NoNeutralAxis = "None (fully compressed)";

    /// <summary>The neutral axis depth the card reads a section without one at: fully in tension.</summary>
    public const string NoNeutralAxisInTension = "None (fully in tension)";

    /// <summary>
    /// Read for concrete in tension, which the section response leaves out.
    /// </summary>
    public const string ConcreteNotCountedInTension = "Not counted (EC2 3.1.7)";
    /// <summary>
    /// Read for steel whose strain has reached yield or gone beyond it.
    /// </summary>
    public const string SteelAtOrBeyondYield = "At or beyond yield";
    /// <summary>
    /// Read where no bar lies in the tension zone at this point.
    /// </summary>
    public const string NoBarInTension = "No bar in tension here";
    /// <summary>
    /// Read for a point that none of the other readings describes.
    /// </summary>
    public const string NotClassified = "Not classified at this point";
}

/// <summary>The heading the card's earlier grade designation sits under.</summary>
public static class GradeAliasCopy {
    public const string Heading = "Earlier designation";
}
