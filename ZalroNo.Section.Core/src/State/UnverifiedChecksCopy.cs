using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The wording the editor's heads-up line and the report's matching summary read out, so the two
/// have one place that names what a section could not verdict, and why.
/// </summary>
public static class UnverifiedChecksCopy
{
    /// <summary>
    /// The predicate where the named checks do not all share one of the two reasons
    /// <see cref="ShortOfAVerdict"/> records.
    /// </summary>
    public const string CouldNotBeCheckedPhrase = "could not be checked";

    /// <summary>
    /// The predicate where every named check was not checked for fire.
    /// </summary>
    public const string FireCouldNotBeChecked = "could not be checked for this section";

    /// <summary>
    /// Names <paramref name="checks"/> as a subject and says what was short of them, in the
    /// sentence the editor's heads-up line and the report's matching summary both read out.
    ///
    /// <para>
    /// One or two checks are named in full; more get the first of them named with a count of
    /// the rest.
    /// </para>
    /// </summary>
    public static string Sentence(IReadOnlyList<UnverifiedRow> checks, string couldNotBeComputed) =>
        $"{Subject(checks)} {Predicate(checks, couldNotBeComputed)}";

    /// <summary>
    /// Arm order matters: [var first, ..] would also match one or two checks, so it must come after
    /// them and only takes three or more. Four checks read "A and 3 other checks". Sentence builds
    /// the subject before the predicate, so an empty list throws here before Predicate's All calls,
    /// which would hold vacuously on it.
    /// </summary>
    private static string Subject(IReadOnlyList<UnverifiedRow> checks) => checks switch
    {
        [var only]                => only.DisplayName,
        [var first, var second]   => $"{first.DisplayName} and {second.DisplayName}",
        [var first, ..]           => $"{first.DisplayName} and {checks.Count - 1} other checks",
        []                        => throw new ArgumentException(
                                         "A sentence about checks that were not verified names at least one.",
                                         nameof(checks)),
    };

    /// <summary>
    /// <paramref name="couldNotBeComputed"/> where every check could not be computed,
    /// <see cref="FireCouldNotBeChecked"/> where every check was not checked for fire, and
    /// otherwise <see cref="CouldNotBeCheckedPhrase"/>.
    /// </summary>
    private static string Predicate(IReadOnlyList<UnverifiedRow> checks, string couldNotBeComputed) =>
        checks.All(check => check.Why == ShortOfAVerdict.CouldNotBeComputed) ? couldNotBeComputed :
        checks.All(check => check.Why == ShortOfAVerdict.FireNotChecked)    ? FireCouldNotBeChecked :
        CouldNotBeCheckedPhrase;
}
