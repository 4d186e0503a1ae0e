using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Presentation projection shared by both checks tabs' evaluated-combination selector - the
/// flyout model, the two code-disclosure strings (<see cref="PerCodeDetailText"/>,
/// <see cref="Disclosure"/>), and the persisted-key codec - over the per-criterion
/// <see cref="EvaluatedCombinationSetting"/>. No UI dependency.
/// </summary>
public static class EvaluatedCombinationProjection
{
    /// <summary>Stable string tag persisted per check key; a null setting yields an empty string.
    /// Extend <see cref="SettingFromKey"/> alongside any new case.</summary>
    public static string KeyOf(EvaluatedCombinationSetting setting)
    {
        // The key embeds the enum member name, and SettingFromKey reads it back with Enum.Parse.
        // Renaming a LimitState member therefore breaks keys that were saved earlier. A setting
        // subtype not listed here throws at run time.
        return setting switch
        {
            null => "",
            EvaluatedCombinationSetting.PerCode => "PerCode",
            EvaluatedCombinationSetting.Pinned p => $"Pinned:{p.LimitState}",
            EvaluatedCombinationSetting.Fallback f => $"Fallback:{f.LimitState}",
        };
    }

    /// <summary>Inverse of <see cref="KeyOf"/> over persisted values. An unrecognized key throws
    /// <see cref="NotSupportedException"/>.</summary>
    public static EvaluatedCombinationSetting SettingFromKey(string key)
    {
        // These prefixes must match the interpolated forms in KeyOf character for character,
        // because the comparison is ordinal. If the prefix is known but the state name is not,
        // Enum.Parse throws ArgumentException rather than NotSupportedException.
        const string pinnedPrefix = "Pinned:";
        const string fallbackPrefix = "Fallback:";
        return key switch
        {
            "PerCode" => EvaluatedCombinationSetting.Default,
            _ when key.StartsWith(pinnedPrefix, StringComparison.Ordinal) =>
                new EvaluatedCombinationSetting.Pinned(
                    Enum.Parse<LimitState>(key[pinnedPrefix.Length..])),
            _ when key.StartsWith(fallbackPrefix, StringComparison.Ordinal) =>
                new EvaluatedCombinationSetting.Fallback(
                    Enum.Parse<LimitState>(key[fallbackPrefix.Length..])),
            _ => throw new NotSupportedException($"Unrecognized evaluated-combination key '{key}'."),
        };
    }

    /// <summary>Selector/provenance wording of an SLS combination: Characteristic, Frequent,
    /// Quasi-permanent; an ALS case word (ULS/EQU/Accidental) passes through. Pair with
    /// ToLowerInvariant wherever the word sits mid-sentence/item.</summary>
    public static string Word(LimitState ls)
    {
        // There is no default arm, so a LimitState value not listed here throws at run time. The
        // same holds for ShortLabel and InSentence.
        return ls switch
        {
            LimitState.ULS => "ULS",
            LimitState.EQU => "EQU",
            LimitState.SLS_Characteristic => "Characteristic",
            LimitState.SLS_Frequent => "Frequent",
            LimitState.SLS_QuasiPermanent => "Quasi-permanent",
            LimitState.ACC => "Accidental",
        };
    }

    /// <summary>Compact chip form of <see cref="Word"/> for combination rows and status badges.
    /// Only the SLS and accidental spellings change.</summary>
    public static string ShortLabel(LimitState ls)
    {
        return ls switch
        {
            LimitState.ULS => "ULS",
            LimitState.EQU => "EQU",
            LimitState.SLS_Characteristic => "Char",
            LimitState.SLS_Frequent => "Freq",
            LimitState.SLS_QuasiPermanent => "QP",
            LimitState.ACC => "Acc",
        };
    }

    /// <summary>Row-badge state word for a criterion whose rolls can be governed by more than one load
    /// level. A <see cref="EvaluatedCombinationSetting.Pinned"/> setting names its pinned state, and a
    /// <see cref="EvaluatedCombinationSetting.Fallback"/> whose code-prescribed state has no combinations
    /// names its fallback state. Otherwise the chip names <paramref name="governingOfSeveral"/>, or is
    /// null when no single level governs.</summary>
    public static string? RowStateLabel(EvaluatedCombinationSetting setting, bool codePrescribedHasCombinations,
        LimitState? governingOfSeveral)
    {
        // Arm order matters. Pinned wins regardless of combinations. A Fallback whose prescribed
        // level has combinations drops to the last arm and is labelled exactly like PerCode.
        return setting switch
        {
            EvaluatedCombinationSetting.Pinned p => ShortLabel(p.LimitState),
            EvaluatedCombinationSetting.Fallback f when !codePrescribedHasCombinations => ShortLabel(f.LimitState),
            EvaluatedCombinationSetting.Fallback or EvaluatedCombinationSetting.PerCode or null =>
                governingOfSeveral is { } level ? ShortLabel(level) : null,
        };
    }

    /// <summary>State word for a criterion as the code prescribes it. <paramref name="companion"/> is the
    /// code's other permitted state where one exists; null reads simply as the prescribed state.</summary>
    public static string PerCodeWord(LimitState codePrescribed, LimitState? companion) =>
        companion is { } other
            ? Word(codePrescribed) + " and " + Word(other).ToLowerInvariant()
            : Word(codePrescribed);

    /// <summary>The "checked under X" clause for a criterion evaluated in <paramref name="evaluated"/>,
    /// with <paramref name="alongside"/> the code's other permitted state where one exists. Null reads as
    /// the evaluated state alone.</summary>
    public static string CheckedUnder(LimitState evaluated, LimitState? alongside) =>
        alongside is { } other
            ? EvaluatedCombinationCopy.CheckedUnder(InSentence(evaluated), InSentence(other))
            : EvaluatedCombinationCopy.CheckedUnder(InSentence(evaluated));

    /// <summary>
    /// ULS and EQU stay upper-case because they are acronyms. The others are lowered to sit
    /// mid-sentence, so "Quasi-permanent" becomes "quasi-permanent".
    /// </summary>
    private static string InSentence(LimitState ls) =>
        ls switch
        {
            LimitState.ULS or LimitState.EQU => Word(ls),
            LimitState.SLS_Characteristic or LimitState.SLS_Frequent or LimitState.SLS_QuasiPermanent or LimitState.ACC => Word(ls).ToLowerInvariant(),
        };

    /// <summary>The actionable code-disclosure: null when the setting is the code-prescribed inherit, or a
    /// fallback that lands on the prescribed state; otherwise the sentence naming the evaluated state,
    /// the code-prescribed state and the code paragraph <paramref name="ec2Paragraph"/> prescribing it.
    /// SLS evaluated states get the SLS wording, all others the off-code wording.</summary>
    public static string? Disclosure(EvaluatedCombinationSetting setting, LimitState evaluated,
        LimitState codePrescribed, string ec2Paragraph)
    {
        // PerCode returns before the evaluated state is considered, so no disclosure follows
        // whatever level it resolves to.
        if (setting is EvaluatedCombinationSetting.PerCode)
            return null;
        // A Pinned setting on the prescribed state still produces a sentence. Only a Fallback that
        // lands on it is silent.
        if (setting is EvaluatedCombinationSetting.Fallback && evaluated == codePrescribed)
            return null;

        string evaluatedWord = Word(evaluated);
        string codePrescribedWord = Word(codePrescribed);
        // The wording follows the evaluated state, not the prescribed one. For example, ULS
        // evaluated against a prescribed SLS level gets the off-code wording.
        return evaluated.IsSls()
            ? EvaluatedCombinationCopy.SlsDisclosure(evaluatedWord, codePrescribedWord, ec2Paragraph)
            : EvaluatedCombinationCopy.OffCodeDisclosure(evaluatedWord, codePrescribedWord, ec2Paragraph);
    }

    /// <summary>The results-level message for a criterion whose evaluated state has no combinations.</summary>
    public static string MissingCombinationMessage(LimitState evaluated) =>
        EvaluatedCombinationCopy.MissingCombination(Word(evaluated));

    /// <summary>Label of the inline action that moves a criterion to the suggested state, as computed
    /// by <see cref="ClosestAvailableFallback"/>.</summary>
    public static string FallbackActionLabel(LimitState suggested) =>
        EvaluatedCombinationCopy.FallbackAction(Word(suggested));

    /// <summary>Detail text of the per-code entry: the code-prescribed state (with its companion) and the
    /// prescribing paragraph, or, for a fallback whose code-prescribed state has no combinations, the
    /// wording that names the fallback state used until such combinations exist.</summary>
    public static string PerCodeDetailText(LimitState codePrescribed, LimitState? companion, string ec2Paragraph,
        EvaluatedCombinationSetting setting, bool codePrescribedHasCombinations)
    {
        string prescribedIn = EvaluatedCombinationCopy.PrescribedIn(ec2Paragraph);
        // Only a Fallback with no prescribed combinations gets the until-combinations-exist
        // wording, and that wording drops the companion state. Every other case names the
        // prescribed state together with its companion.
        return setting is EvaluatedCombinationSetting.Fallback fallback && !codePrescribedHasCombinations
            ? EvaluatedCombinationCopy.PerCodeUntilCombinationsExist(Word(codePrescribed), prescribedIn, Word(fallback.LimitState))
            : EvaluatedCombinationCopy.PerCode(PerCodeWord(codePrescribed, companion), prescribedIn);
    }

    /// <summary>The results-level note for a criterion that fell back from the code-prescribed state to
    /// <paramref name="fallbackState"/>.</summary>
    public static string FallbackTransitionNote(LimitState fallbackState, LimitState codePrescribed) =>
        EvaluatedCombinationCopy.FallbackTransition(Word(codePrescribed), Word(fallbackState));

    /// <summary>Presentation order for the load-level ladder the closest-headroom computation uses: the
    /// SLS ladder least to most severe (its <see cref="SlsLadderRank"/> order), then ULS, EQU and
    /// Accidental. An explicit scheme rather than <see cref="LimitState"/>'s enum order.</summary>
    private static int LoadLevelRank(LimitState ls) => ls switch
    {
        LimitState.SLS_QuasiPermanent => 0,
        LimitState.SLS_Frequent => 1,
        LimitState.SLS_Characteristic => 2,
        LimitState.ULS => 3,
        LimitState.EQU => 4,
        LimitState.ACC => 5,
    };

    /// <summary>Strictness order over the SLS ladder (Quasi-permanent &lt; Frequent &lt; Characteristic).
    /// Defined for SLS levels only.</summary>
    private static int SlsLadderRank(LimitState ls) => ls switch
    {
        LimitState.SLS_Characteristic => 2,
        LimitState.SLS_Frequent => 1,
        LimitState.SLS_QuasiPermanent => 0,
        _ => throw new InvalidOperationException($"'{ls}' has no SLS-ladder rank - only Characteristic/Frequent/Quasi-permanent order."),
    };

    /// <summary>Closest available load level to the code-prescribed one: the one at the smallest
    /// <see cref="LoadLevelRank"/> distance, ties to the lower rank; <c>null</c> when nothing is
    /// available.</summary>
    public static LimitState? ClosestAvailableFallback(LimitState codePrescribed,
        IReadOnlyCollection<LimitState> availableLimitStates)
    {
        // First() throws on an empty sequence, so the empty case has to return null before the
        // query runs.
        if (availableLimitStates.Count == 0)
            return null;
        // The prescribed rank is computed once, outside the sort key.
        int codePrescribedRank = LoadLevelRank(codePrescribed);
        // Rows are ordered by rank distance from the prescribed level, and ties go to the lower
        // rank. For example, with Characteristic prescribed (rank 2) and Frequent (1) and ULS (3)
        // available, both are distance 1, so Frequent is returned. Duplicates in the collection do
        // not change the result.
        return availableLimitStates
            .OrderBy(ls => Math.Abs(LoadLevelRank(ls) - codePrescribedRank))
            .ThenBy(LoadLevelRank)
            .First();
    }

    /// <summary>True when <paramref name="evaluated"/> is an SLS state LESS strict than the code-prescribed
    /// SLS state on the SLS ladder (<see cref="SlsLadderRank"/>).</summary>
    public static bool IsLessStrictThanCodePrescribed(LimitState evaluated, LimitState codePrescribed) =>
        evaluated.IsSls() && codePrescribed.IsSls() && SlsLadderRank(evaluated) < SlsLadderRank(codePrescribed);

    /// <summary>The "not conservative vs code prescription" warning sentence for an off-code
    /// SLS-ladder state - null when the state is not less strict than the code-prescribed one.</summary>
    public static string? UnconservativeWarning(LimitState evaluated, LimitState codePrescribed) =>
        IsLessStrictThanCodePrescribed(evaluated, codePrescribed)
            ? EvaluatedCombinationCopy.Unconservative(Word(evaluated), Word(codePrescribed))
            : null;

    /// <summary>Report disclosure: the state fact (<see cref="Disclosure"/>) with the
    /// unconservativeness qualifier (<see cref="UnconservativeWarning"/>) joined when there is one.
    /// Null exactly when <see cref="Disclosure"/> is.</summary>
    public static string? ReportDisclosure(EvaluatedCombinationSetting setting, LimitState evaluated,
        LimitState codePrescribed, string ec2Paragraph)
    {
        // The unconservative qualifier is appended only to an existing fact, so a PerCode setting
        // never shows it on its own.
        string? fact = Disclosure(setting, evaluated, codePrescribed, ec2Paragraph);
        if (fact is null)
            return null;
        // The IsSls checks short-circuit before SlsLadderRank, which throws for non-SLS states.
        // Frequent (1) against Characteristic (2) adds the warning. Characteristic against
        // Frequent adds nothing.
        string? qualifier = UnconservativeWarning(evaluated, codePrescribed);
        return qualifier is null ? fact : fact + " " + qualifier;
    }

    /// <summary>Options offered in the selector flyout: per code, then pins for Characteristic, Frequent,
    /// Quasi-permanent and ULS; EQU and Accidental pins follow only when those states are present.</summary>
    /// <param name="presentLimitStates">The load levels present in the design.</param>
    public static IReadOnlyList<Option> FlyoutOptions(IReadOnlyCollection<LimitState> presentLimitStates)
    {
        // The three SLS pins and the ULS pin are offered even when the design has no such cases.
        // The list order is the order shown in the flyout.
        List<Option> options =
        [
            new Option(EvaluatedCombinationSetting.Default, "Per code"),
            Pin(LimitState.SLS_Characteristic),
            Pin(LimitState.SLS_Frequent),
            Pin(LimitState.SLS_QuasiPermanent),
            Pin(LimitState.ULS),
        ];
        // EQU and Accidental are appended after ULS, and only when present, so the earlier entries
        // keep their positions either way.
        if (presentLimitStates.Contains(LimitState.EQU))
            options.Add(Pin(LimitState.EQU));
        if (presentLimitStates.Contains(LimitState.ACC))
            options.Add(Pin(LimitState.ACC));
        return options;
    }

    /// <summary>One flyout entry: the persisted <see cref="EvaluatedCombinationSetting"/> value plus its
    /// label. Key is the persistence tag, AccessibleName the name of the flyout row.</summary>
    public sealed record Option(EvaluatedCombinationSetting Setting, string Label)
    {
        /// <summary>
        /// The key is recomputed from Setting on every read, so it always agrees with KeyOf.
        /// </summary>
        public string Key => KeyOf(Setting);

        /// <summary>The UI Automation name of the flyout row for this option, derived from the label.</summary>
        public string AccessibleName => Label;
    }

    /// <summary>
    /// Pins use the full Word spelling, such as "Quasi-permanent", not the ShortLabel chip form.
    /// </summary>
    private static Option Pin(LimitState ls) => new(new EvaluatedCombinationSetting.Pinned(ls), Word(ls));
}
