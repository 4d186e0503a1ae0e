namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Where the neutral axis (zero-stress plane) lies, in physical section coordinates,
/// as one of three mutually exclusive states.
/// <list type="bullet">
///   <item><description><see cref="Inside"/> — the axis threads the section; carries its depth from the top edge.</description></item>
///   <item><description><see cref="WhollyCompressed"/> — the axis sits above the section (every fibre in compression).</description></item>
///   <item><description><see cref="WhollyInTension"/> — the axis sits below the section (every fibre in tension).</description></item>
/// </list>
/// </summary>
public abstract record NeutralAxisPlace {
    /// <summary>
    /// The private constructor means only the nested records can derive. Inside, WhollyCompressed
    /// and WhollyInTension are therefore the only possible states, and a switch over them can cover
    /// every case.
    /// </summary>
    private NeutralAxisPlace() { }

    /// <summary>The axis crosses the section; <paramref name="BelowTop_mm"/> is its distance below the top edge in mm.</summary>
    public sealed record Inside(double BelowTop_mm) : NeutralAxisPlace;

    /// <summary>The axis lies above the section — wholly compressed.</summary>
    public sealed record WhollyCompressed : NeutralAxisPlace;

    /// <summary>The axis lies below the section — wholly in tension.</summary>
    public sealed record WhollyInTension : NeutralAxisPlace;
}
