namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The shared sentences of the evaluated-combination disclosure: what its suggested fallback is called,
/// what its prescribed combination is called, its Guidance and How lines, and its Unconservative prose, each as one
/// producer so the wording at every site stays the same.
/// </summary>
/// <remarks>
/// The vocabulary arrives as pre-rendered text: the upper-case word ("Quasi-permanent", "Seismic"), lowered
/// within the prose.
/// </remarks>
public static class EvaluatedCombinationCopy
{
    /// <summary>The SLS disclosure line: the combination evaluated and the one the cited paragraph prescribes.</summary>
    /// <param name="evaluatedWord">The combination the check was evaluated for, e.g. <c>"Quasi-permanent"</c>.</param>
    /// <param name="codeWord">What the national annex prescribes for this member, e.g. <c>"Frequent"</c>.</param>
    /// <param name="ec2Paragraph">The EC2 paragraph prescribing the member type's combination.</param>
    public static string SlsDisclosure(string evaluatedWord, string codeWord, string ec2Paragraph)
        => $"Checked for the {InSentence(evaluatedWord)} combination ({DesignCheckClause.Full(ec2Paragraph)} prescribes " +
           $"{InSentence(codeWord)} for this member).";

    /// <param name="evaluatedWord">The combination the check was evaluated for, e.g. <c>"Characteristic"</c>.</param>
    /// <param name="codeWord">What EC2 prescribes for this member, e.g. <c>"Accidental"</c>.</param>
    /// <param name="ec2Paragraph">The EC2 paragraph prescribing it.</param>
    public static string OffCodeDisclosure(string evaluatedWord, string codeWord, string ec2Paragraph)
        => $"Checked for the {InSentence(evaluatedWord)} combination; not per Eurocode for this check " +
           $"({DesignCheckClause.Full(ec2Paragraph)} prescribes {InSentence(codeWord)} for this member).";

    /// <summary>The Not-checked line when the project has no combinations of the code's prescribed type at all.</summary>
    /// <param name="evaluatedWord">The prescribed combination, e.g. <c>"Seismic"</c>.</param>
    public static string MissingCombination(string evaluatedWord)
        => "No " + InSentence(evaluatedWord) + " combinations in this project";

    /// <returns>The suggested action, e.g. "Check using characteristic forces instead".</returns>
    public static string FallbackAction(string suggestedWord)
        => "Check using " + InSentence(suggestedWord) + " forces instead";

    /// <returns>For example, <c>"Per code: Accidental, EN 1992-1-1 …"</c>.</returns>
    public static string PerCode(string codeWord, string prescribedIn)
        => "Per code: " + codeWord + ", " + prescribedIn;

    /// <returns>The full citation of <paramref name="ec2Paragraph"/>.</returns>
    public static string PrescribedIn(string ec2Paragraph)
        => DesignCheckClause.Full(ec2Paragraph);

    /// <returns>For example, <c>"the characteristic combination"</c>.</returns>
    public static string CheckedUnder(string evaluatedWord)
        => "the " + InSentence(evaluatedWord) + " combination";

    /// <returns>For example, <c>"the characteristic and frequent combinations"</c>.</returns>
    public static string CheckedUnder(string evaluatedWord, string alongsideWord)
        => $"the {InSentence(evaluatedWord)} and {InSentence(alongsideWord)} combinations";

    /// <summary>The two-phase composition: <see cref="PerCode"/> followed by the fallback used until
    /// <paramref name="codeWord"/> combinations are entered.</summary>
    /// <param name="codeWord">What the national annex prescribes for this member, e.g. <c>"Accidental"</c>.</param>
    /// <param name="prescribedIn">Where it is prescribed.</param>
    /// <param name="fallbackWord">The stand-in combination evaluated meanwhile, e.g. <c>"Characteristic"</c>.</param>
    /// <returns>For example, <c>"Per code: Accidental, … (using characteristic until accidental combinations are entered)"</c>.</returns>
    public static string PerCodeUntilCombinationsExist(string codeWord, string prescribedIn, string fallbackWord)
        => $"{PerCode(codeWord, prescribedIn)} (using {InSentence(fallbackWord)} until {InSentence(codeWord)} combinations are entered)";

    /// <returns>For example, "Now checked for seismic per code; previously characteristic, fallback."</returns>
    public static string FallbackTransition(string codeWord, string fallbackWord)
        => $"Now checked for {InSentence(codeWord)} per code; previously {InSentence(fallbackWord)}, fallback.";

    /// <summary>The Unconservative verdict's conclusion: the check ran against a fallback and the national annex prescribes another combination.</summary>
    /// <param name="evaluatedWord">The fallback combination the check was evaluated for, e.g. <c>"Characteristic"</c>.</param>
    /// <param name="codeWord">What the national annex prescribes for this member, e.g. <c>"Accidental"</c>.</param>
    public static string Unconservative(string evaluatedWord, string codeWord)
        => $"Checked for the {InSentence(evaluatedWord)} combination. The National Annex prescribes {InSentence(codeWord)} for this member, " +
           "so the result may be unconservative.";

    /// <summary>The lower-case form of a capitalised word for use within a sentence; words such as "SLS", "QP" or "ULS (BC2)" stay as they are.</summary>
    private static string InSentence(string word)
        => word.Length > 1 && char.IsUpper(word[0]) && char.IsLower(word[1]) ? char.ToLowerInvariant(word[0]) + word[1..] : word;
}
