using System.Collections.Generic;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The cracking verdict of one SLS combination: the section is uncracked, cracked, or the verdict could not be
/// established.</summary>
public abstract record CrackingVerdict
{
    /// <summary>
    /// The private constructor keeps the three nested records as the only verdicts, so code
    /// matching on a verdict can cover every case.
    /// </summary>
    private CrackingVerdict()
    {
    }

    /// <summary>The section stays uncracked under the combination.</summary>
    public sealed record Uncracked : CrackingVerdict;

    /// <summary>The section cracks under the combination.</summary>
    public sealed record Cracked : CrackingVerdict;

    /// <summary>Cracking could not be established; names the withheld cases and the first cause.</summary>
    public sealed record NotEstablished(IReadOnlyList<string> WithheldCaseNames, string FirstCause) : CrackingVerdict;
}
