using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// Writeback for the restraint editor. The host supplies a delegate that takes
/// the edited restraint condition.
/// </summary>
public sealed record RestraintEditorCallbacks(
    Action<RestraintCondition> SetRestraintCondition);

/// <summary>
/// Writebacks for the combination editor. Each is keyed by its <see
/// cref="DesignCheckType"/>. They set the evaluated combination and the
/// <see cref="AcknowledgedSituation"/> for unconservative and fallback-transition cases.
/// </summary>
public sealed record CombinationEditorCallbacks(
    Action<DesignCheckType, EvaluatedCombinationSetting> SetEvaluatedCombination,
    Action<DesignCheckType, AcknowledgedSituation> SetUnconservativeAck,
    Action<DesignCheckType, AcknowledgedSituation> SetFallbackTransitionAck);
