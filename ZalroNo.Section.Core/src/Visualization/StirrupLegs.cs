namespace ZalroNo.Section.Core.Visualization;

using ZalroNo.Section.Core.State;

/// <summary>
/// Vertical legs of a stirrup cage. <see cref="Closed"/> has an explicit integer leg count;
/// <see cref="Smeared"/> has a transverse spacing for smeared multi-leg links. Mirrors
/// <see cref="StirrupState"/>.
/// </summary>
public abstract record StirrupLegs
{
  /// <summary>
  /// Private so that only the nested Closed and Smeared records can derive. Code that switches on
  /// StirrupLegs therefore sees exactly the two cases that Of produces from the two Match branches.
  /// </summary>
  private StirrupLegs()
  {
  }

  /// <summary>Projects <paramref name="links"/> into the legs vocabulary.</summary>
  public static StirrupLegs Of(StirrupState links) =>
    links.Match<StirrupLegs>(
      link => new Closed(link.LegCount),
      smeared => new Smeared(smeared.TransverseSpacing));

  /// <summary>Single closed stirrup with a known leg count.</summary>
  /// <param name="Count">Number of legs.</param>
  public sealed record Closed(int Count) : StirrupLegs;

  /// <summary>Multi-leg stirrups smeared as a single effective layer.</summary>
  /// <param name="TransverseSpacing">Spacing between adjacent legs in mm.</param>
  public sealed record Smeared(double TransverseSpacing) : StirrupLegs;
};
