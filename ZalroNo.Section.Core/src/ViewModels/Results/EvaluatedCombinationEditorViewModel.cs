/*
 * Mirrors one design check's combination-override state for the UI. UpdateFrom copies a check
 * result into reactive properties, and the constructor derives read-only display properties from
 * them through WhenAnyValue and ToProperty. Every helper and subscription sits in one
 * CompositeDisposable that Dispose ends. Any non-null change to EvaluatedCombination after its
 * first value goes to the combination callback: changes made through the key setter,
 * CreateFallback or UpdateFrom all count. The two dismiss commands report acknowledgements through
 * the other two callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.LoadCases;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using CompositeDisposable = System.Reactive.Disposables.CompositeDisposable;

namespace ZalroNo.Section.Core.ViewModels.Results
{
    /// <summary>
    /// One design check's combination-override editor. <see cref="UpdateFrom"/>
    /// refreshes it from the check's result; <see cref="CheckType"/> says which row
    /// it edits. The optional callbacks receive the user's changes and
    /// acknowledgements; left null, it only holds values.
    /// </summary>
    public partial class EvaluatedCombinationEditorViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Fixed at construction and passed as the first argument of every callback, so a host can
        /// route reports to the right row.
        /// </summary>
        public DesignCheckType CheckType { get; }

        /// <summary>Stable key of the evaluated combination, keyed to
        /// <see cref="EvaluatedCombination"/>.</summary>
        public string EvaluatedCombinationKey
        {
            // Reads the derived helper rather than a field, so a key written to the setter shows
            // up here only once KeyOf has projected the new EvaluatedCombination.
            get => _evaluatedCombinationKeyHelper.Value;
            set
            {
                // A null key is ignored and leaves the current combination as it is.
                if (value != null)
                {
                    EvaluatedCombination = EvaluatedCombinationProjection.SettingFromKey(value);
                }
            }
        }

        /// <summary>
        /// Written out here because this property has a hand-written setter; the other helpers
        /// assigned in the constructor come from the [ObservableAsProperty] fields below.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string?> _evaluatedCombinationKeyHelper;

        /// <summary>
        /// Holds every helper and the change subscription, so disposing it stops all derived
        /// updates and all callback reports.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Left null, user changes stay local and are not reported.
        /// </summary>
        private readonly Action<DesignCheckType, EvaluatedCombinationSetting>? _setEvaluatedCombination;
        private readonly Action<DesignCheckType, AcknowledgedSituation>? _setUnconservativeAck;
        private readonly Action<DesignCheckType, AcknowledgedSituation>? _setFallbackTransitionAck;

        [Reactive] private string _ec2Paragraph = "";
        /// <summary>
        /// Null after Reset or before the first UpdateFrom; the derived pipelines pattern-match it
        /// away instead of failing.
        /// </summary>
        [Reactive] private EvaluatedCombinationSetting _evaluatedCombination;
        [Reactive] private LimitState? _codePrescribedLimitState;
        [Reactive] private string? _unconservativeWarning;
        [Reactive] private bool _codePrescribedHasCombinations;
        [Reactive] private LimitState? _suggestedFallback;
        [Reactive] private LimitState? _companionLimitState;
        [Reactive] private LimitState? _governingLimitState;
        [Reactive] private string? _fallbackTransitionNote;
        /// <summary>
        /// Only a new collection instance rebuilds FlyoutOptions, because WhenAnyValue sees
        /// property changes, not mutation inside the collection.
        /// </summary>
        [Reactive] private IReadOnlyCollection<LimitState> _presentLimitStates = Array.Empty<LimitState>();

        [ObservableAsProperty] private string? _evaluatedStateLabel;
        [ObservableAsProperty] private bool _isCombinationOverridden;
        [ObservableAsProperty] private bool _isUnconservativeOverride;
        [ObservableAsProperty] private bool _showUnconservativeWarning;
        [ObservableAsProperty] private IReadOnlyList<EvaluatedCombinationProjection.Option> _flyoutOptions = Array.Empty<EvaluatedCombinationProjection.Option>();
        [ObservableAsProperty] private string? _fallbackActionLabel;
        [ObservableAsProperty] private bool _showFallbackTransitionNote;
        [ObservableAsProperty] private string _perCodeDetailText = "";

        public EvaluatedCombinationEditorViewModel(
            DesignCheckType checkType,
            Action<DesignCheckType, EvaluatedCombinationSetting>? setEvaluatedCombination = null,
            Action<DesignCheckType, AcknowledgedSituation>? setUnconservativeAck = null,
            Action<DesignCheckType, AcknowledgedSituation>? setFallbackTransitionAck = null)
        {
            CheckType = checkType;
            _setEvaluatedCombination = setEvaluatedCombination;
            _setUnconservativeAck = setUnconservativeAck;
            _setFallbackTransitionAck = setFallbackTransitionAck;

            // Whether the chosen combination, resolved for this check's code, is
            // less strict than the one the code prescribes.
            _isUnconservativeOverrideHelper = this
                .WhenAnyValue(
                    x => x.EvaluatedCombination,
                    x => x.CodePrescribedLimitState,
                    x => x.CodePrescribedHasCombinations,
                    (e, limit, hasCombinations) =>
                        e is { } eval && limit is { } l &&
                        EvaluatedCombinationProjection.IsLessStrictThanCodePrescribed(
                            eval.Resolve(l, hasCombinations), l))
                .ToProperty(this, x => x.IsUnconservativeOverride)
                .DisposeWith(_subscriptions);

            // Any non-null text counts as a warning, including an empty string.
            _showUnconservativeWarningHelper = this
                .WhenAnyValue(x => x.UnconservativeWarning)
                .Select(w => w != null)
                .ToProperty(this, x => x.ShowUnconservativeWarning)
                .DisposeWith(_subscriptions);

            // Action-button wording for the suggested fallback.
            _fallbackActionLabelHelper = this
                .WhenAnyValue(x => x.SuggestedFallback)
                .Select(s => s is { } fallback
                    ? EvaluatedCombinationProjection.FallbackActionLabel(fallback)
                    : null)
                .ToProperty(this, x => x.FallbackActionLabel)
                .DisposeWith(_subscriptions);

            _showFallbackTransitionNoteHelper = this
                .WhenAnyValue(x => x.FallbackTransitionNote)
                .Select(n => n != null)
                .ToProperty(this, x => x.ShowFallbackTransitionNote)
                .DisposeWith(_subscriptions);

            // Hidden when the separate warning is showing or when RowStateLabel yields nothing.
            // Otherwise the label gets a ⚠ prefix when the override is less strict, so a label "X"
            // becomes "⚠ X".
            _evaluatedStateLabelHelper = this
                .WhenAnyValue(x => x.EvaluatedCombination, x => x.CodePrescribedHasCombinations, x => x.IsUnconservativeOverride, x => x.GoverningLimitState, x => x.ShowUnconservativeWarning)
                .Select(t =>
                {
                    if (t.Item5
                        || EvaluatedCombinationProjection.RowStateLabel(t.Item1, t.Item2, t.Item4) is not { } label)
                    {
                        return null;
                    }
                    return t.Item3 ? $"⚠ {label}" : label;
                })
                .ToProperty(this, x => x.EvaluatedStateLabel)
                .DisposeWith(_subscriptions);
            // Only Pinned and Fallback settings count as overrides; null and any other variant do
            // not.
            _isCombinationOverriddenHelper = this
                .WhenAnyValue(x => x.EvaluatedCombination)
                .Select(s => s is EvaluatedCombinationSetting.Pinned or EvaluatedCombinationSetting.Fallback)
                .ToProperty(this, x => x.IsCombinationOverridden)
                .DisposeWith(_subscriptions);
            // Recomputed on every combination change, which is how the setter's write comes back
            // through the getter.
            _evaluatedCombinationKeyHelper = this
                .WhenAnyValue(x => x.EvaluatedCombination)
                .Select(EvaluatedCombinationProjection.KeyOf)
                .ToProperty(this, x => x.EvaluatedCombinationKey)
                .DisposeWith(_subscriptions);
            // The menu entries depend only on the limit states present, not on the current
            // selection.
            _flyoutOptionsHelper = this
                .WhenAnyValue(x => x.PresentLimitStates)
                .Select(EvaluatedCombinationProjection.FlyoutOptions)
                .ToProperty(this, x => x.FlyoutOptions)
                .DisposeWith(_subscriptions);
            // Empty text when no code-prescribed limit state is known. The projection takes its
            // arguments in a different order from the tuple: limit, companion, paragraph,
            // combination, then hasCombinations.
            _perCodeDetailTextHelper = this
                .WhenAnyValue(
                    x => x.CodePrescribedLimitState,
                    x => x.Ec2Paragraph,
                    x => x.EvaluatedCombination,
                    x => x.CodePrescribedHasCombinations,
                    x => x.CompanionLimitState)
                .Select(t => t.Item1 is { } limit
                    ? EvaluatedCombinationProjection.PerCodeDetailText(
                        limit, t.Item5, t.Item2, t.Item3, t.Item4)
                    : "")
                .ToProperty(this, x => x.PerCodeDetailText)
                .DisposeWith(_subscriptions);

            // Every change after the initial value.
            this.WhenAnyValue(x => x.EvaluatedCombination)
                .Skip(1)
                .DistinctUntilChanged()
                .Where(v => v != null)
                .Subscribe(v => _setEvaluatedCombination?.Invoke(CheckType, v))
                .DisposeWith(_subscriptions);
        }

        /// <summary>
        /// Assigns the result's fields one at a time, so derived properties may recompute several
        /// times with a mix of old and new values before settling. If the result's combination
        /// differs from the current one, the change callback fires as if the user had chosen it.
        /// </summary>
        public void UpdateFrom(DesignCheckResult result)
        {
            Ec2Paragraph = result.Ec2Paragraph;
            EvaluatedCombination = result.EvaluatedCombination;
            CodePrescribedLimitState = result.CodePrescribedLimitState;
            UnconservativeWarning = result.UnconservativeWarning;
            CodePrescribedHasCombinations = result.CodePrescribedHasCombinations;
            SuggestedFallback = result.SuggestedFallback;
            FallbackTransitionNote = result.FallbackTransitionNote;
            CompanionLimitState = result.CompanionLimitState;
            GoverningLimitState = result.GoverningLimitState;
        }

        /// <summary>Back to nothing computed.</summary>
        public void Reset()
        {
            // Setting null here reaches no callback, because the change subscription filters out
            // null. Ec2Paragraph and PresentLimitStates keep their last values.
            EvaluatedCombination = null;
            CodePrescribedLimitState = null;
            UnconservativeWarning = null;
            CodePrescribedHasCombinations = false;
            SuggestedFallback = null;
            FallbackTransitionNote = null;
            CompanionLimitState = null;
            GoverningLimitState = null;
        }

        /// <summary>
        /// The generated command wraps this method. It resolves the current setting against the
        /// prescribed state to name the situation being acknowledged.
        /// </summary>
        [ReactiveCommand]
        internal void DismissUnconservativeWarning()
        {
            // Nothing to acknowledge until both a setting and a prescribed limit state are known.
            if (EvaluatedCombination is not { } evaluated ||
                CodePrescribedLimitState is not { } limit)
            {
                return;
            }

            LimitState situation = evaluated.Resolve(limit, CodePrescribedHasCombinations);
            // The acknowledgement pairs the resolved state with the prescribed one, so the host
            // can tell which mismatch was dismissed.
            _setUnconservativeAck?.Invoke(CheckType, new AcknowledgedSituation(situation, limit));
        }

        [ReactiveCommand]
        internal void DismissFallbackTransitionNote()
        {
            // Only a Fallback setting carries a transition to acknowledge; pinned or other
            // settings return quietly.
            if (EvaluatedCombination is not EvaluatedCombinationSetting.Fallback fallback ||
                CodePrescribedLimitState is not { } limit)
            {
                return;
            }

            // Pairs the fallback's own limit state with the prescribed one.
            _setFallbackTransitionAck?.Invoke(CheckType, new AcknowledgedSituation(fallback.LimitState, limit));
        }

        [ReactiveCommand]
        internal void CreateFallback()
        {
            // Without a suggestion from the last result, there is no fallback to create.
            if (SuggestedFallback is not { } fallback)
            {
                return;
            }

            // Goes through the property, so the change subscription reports the new Fallback to
            // the combination callback, and the override flags and labels update.
            EvaluatedCombination = new EvaluatedCombinationSetting.Fallback(fallback);
        }

        public void Dispose()
        {
            // After this, derived properties freeze at their last values and no further changes
            // are reported.
            _subscriptions.Dispose();
        }
    }
}
