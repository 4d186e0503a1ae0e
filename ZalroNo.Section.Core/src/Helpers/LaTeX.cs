namespace ZalroNo.Section.Core.Helpers;

/// <summary>Invariant-culture formatting for LaTeX check formulas whose numeric rendering must not depend on the
/// current culture.</summary>
public static class LaTeX
{
    /// <summary>
    /// Holes render invariantly, so 0.5 stays "0.5" under comma-decimal cultures.
    /// </summary>
    public static string Formula(System.FormattableString formula)
        => System.FormattableString.Invariant(formula);
}
