namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The formatted clause citation, an adapter over the shared
/// <see cref="ZalroNo.Section.DomainObjects.Formatting.ClauseCitation"/> helpers.</summary>
public static class DesignCheckClause
{
  /// <summary>The full form of the clause citation.</summary>
  public static string Full(string clause) =>
    ZalroNo.Section.DomainObjects.Formatting.ClauseCitation.Full(clause);

  /// <summary>The short form of the clause citation. Distinct from <see cref="Full"/> and
  /// <see cref="Reference"/>.</summary>
  public static string Short(string clause) =>
    ZalroNo.Section.DomainObjects.Formatting.ClauseCitation.Short(clause);

  /// <summary>Just the clause reference.</summary>
  public static string Reference(string clause) =>
    ZalroNo.Section.DomainObjects.Formatting.ClauseCitation.Reference(clause);
}
