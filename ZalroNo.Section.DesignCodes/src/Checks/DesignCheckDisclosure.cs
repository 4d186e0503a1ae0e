using System.Collections.Immutable;
using ZalroNo.DesignCodes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>A design check's caveat and detail note as separate carriers. Use <see cref="For"/> at the creation
/// sites: it normalizes empty to null and returns null entirely when both are empty.</summary>
public sealed record DesignCheckDisclosure(string Caveat = null, string DetailNote = null)
{
  /// <summary>The present text for the given pair — null when BOTH are empty, never an empty-string wrapper.</summary>
  public static DesignCheckDisclosure For(string caveat = null, string detailNote = null) =>
    !string.IsNullOrEmpty(caveat) || !string.IsNullOrEmpty(detailNote)
      ? new DesignCheckDisclosure(NullIfEmpty(caveat), NullIfEmpty(detailNote))
      : null;

  /// <summary>
  /// Empty text is stored as null, so callers test one absent state: For("", "x") gives Caveat null
  /// and DetailNote "x". Whitespace-only text is kept unchanged.
  /// </summary>
  private static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;
}
