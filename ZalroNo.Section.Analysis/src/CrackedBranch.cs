using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// How the moment envelope continues once the cracking moment has been exceeded.
/// </summary>
[SuppressMessage(
  "Design",
  "CA1034:Nested types should not be visible",
  Justification = "The nested cases enumerate the distinct ways the cracked branch behaves")]
public abstract record CrackedBranch
{
  /// <summary>
  /// The constructor is private so only the three nested cases can derive. Code matching on them
  /// can treat the set as closed, and a new case needs every such match updated.
  /// </summary>
  private CrackedBranch()
  { }

  /// <summary>
  /// Ordinary behaviour: ongoing cracking is treated as tension stiffening.
  /// </summary>
  public sealed record TensionStiffened
    : CrackedBranch;

  /// <summary>
  /// The section fails as it cracks.
  /// </summary>
  public sealed record FailsAsItCracks
    : CrackedBranch;

  /// <summary>
  /// Ongoing cracking is not treated as tension stiffening.
  /// </summary>
  public sealed record WithoutTensionStiffening
    : CrackedBranch;
}
