namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

#region Clear Spacing Population

/// <summary>
/// Identifies the physical elements whose clear spacing $s$ is being evaluated:
///
///   Individual reinforcing bars, bundles of bars or ducts $\rightarrow$ <see cref="Bars"/>.
///
///   Successive laps and successive links $\rightarrow$ <see cref="Links"/>.
///
///   Transverse legs of links $\rightarrow$ <see cref="Legs"/>.
///
/// The family is closed: the only instances are the three nested sealed records exposed
/// through the static fields. Instances of the same population compare equal.
/// </summary>
public abstract record ClearSpacingPopulation
{
    /// <summary>
    /// Principal bars: clear distance between individual reinforcing bars, bundles of bars or
    /// ducts.
    /// </summary>
    public static readonly ClearSpacingPopulation Bars = new LongitudinalBars();

    /// <summary>
    /// Reinforcement components rather than raw bars: clear distance between successive laps
    /// in a lap joint and between successive links.
    /// </summary>
    public static readonly ClearSpacingPopulation Links = new SuccessiveLinks();

    /// <summary>
    /// Transverse legs of links, as opposed to the links themselves or the principal bars.
    /// </summary>
    public static readonly ClearSpacingPopulation Legs = new LinkLegs();

    /// <summary>
    /// Longitudinal-bar population.
    /// </summary>
    public sealed record LongitudinalBars : ClearSpacingPopulation
    {
    }

    /// <summary>
    /// Successive-link population.
    /// </summary>
    public sealed record SuccessiveLinks : ClearSpacingPopulation
    {
    }

    /// <summary>
    /// Link-leg population.
    /// </summary>
    public sealed record LinkLegs : ClearSpacingPopulation
    {
    }

    /// <summary>
    /// Closed-family record: sealed subclasses only via private constructors.
    /// </summary>
    private ClearSpacingPopulation()
    {
    }
}

#endregion
