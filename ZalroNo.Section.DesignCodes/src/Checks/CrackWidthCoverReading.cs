using System.Collections.Immutable;
using ZalroNo.DesignCodes;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The outcome of reading a member's reinforcement cover for the crack-width check.</summary>
public abstract record CrackWidthCoverReading
{
  /// <summary>The member's cover map was measured, so every layer could be read.</summary>
  public sealed record Measured(MemberNominalCovers Covers) : CrackWidthCoverReading;

  /// <summary>The member's cross-section has no tensile reinforcement at all, so there is no cover of steel to
  /// report.</summary>
  public sealed record NoSteel : CrackWidthCoverReading
  {
    /// <summary>
    /// A private constructor leaves Instance as the only value, so there is no per-member data to
    /// carry.
    /// </summary>
    private NoSteel() { }

    public static NoSteel Instance { get; } = new();
  }

  /// <summary>The member's tensile reinforcement carries no cover measure the crack-width check applies to.</summary>
  public sealed record SteelWithoutCover : CrackWidthCoverReading
  {
    /// <summary>
    /// Like NoSteel, only the shared Instance exists.
    /// </summary>
    private SteelWithoutCover() { }

    public static SteelWithoutCover Instance { get; } = new();
  }

  /// <summary>
  /// The private constructor means only the nested records can derive, so the switch in Match
  /// covers every case without a default arm.
  /// </summary>
  private CrackWidthCoverReading() { }

  /// <summary>Dispatches over the three outcomes of reading the member's cover map.</summary>
  public T Match<T>(
    Func<Measured, T> measured,
    Func<NoSteel, T> noSteel,
    Func<SteelWithoutCover, T> steelWithoutCover) =>
    this switch
    {
      Measured m => measured(m),
      NoSteel n => noSteel(n),
      SteelWithoutCover s => steelWithoutCover(s),
    };
}
