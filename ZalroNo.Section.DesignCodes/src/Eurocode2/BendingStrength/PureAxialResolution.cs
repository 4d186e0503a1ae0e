using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
///     The pure-axial resistance of a section, or the reason there is none.
/// </summary>
internal abstract record PureAxialResolution
{
    /// <summary>
    ///     The pure-axial resistance to carry on the resistance bundle.
    /// </summary>
    public sealed record Resolved(PureAxialResistance Resistance) : PureAxialResolution;

    /// <summary>
    ///     There is no axial resistance to report, for the given reason.
    /// </summary>
    public sealed record Unavailable(string Reason) : PureAxialResolution;
}
