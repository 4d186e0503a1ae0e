using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The outcome of resolving a check's evaluated-combination setting: the setting, the load
/// level it evaluates, the cases under that level, whether the code-prescribed level has combinations,
/// and the suggested fallback level where one applies.</summary>
internal sealed record EvaluatedCombinationResolution<TCase>(
    EvaluatedCombinationSetting EvaluatedCombination,
    LimitState EvaluatedLimitState,
    IReadOnlyList<TCase> EvaluatedCases,
    bool CodePrescribedHasCombinations,
    LimitState? SuggestedFallback);
