/*
 * Holds one RestraintCondition and exposes it to a view as many bindable properties. Each
 * displayed value is an ObservableAsPropertyHelper built in the constructor from WhenAnyValue on
 * RestraintCondition, mapped either through a RestraintConditionProjection function or through a
 * type test on the condition. Each setter builds a new condition with a
 * RestraintConditionProjection call and assigns it back to RestraintCondition, which makes every
 * helper recompute. A final subscription passes each later, distinct, non-null condition to the
 * optional callback, and Dispose ends all of these subscriptions together.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using static ZalroNo.Section.Core.Models.DesignChecks.Restraint.EdgeFactors;
using static ZalroNo.Section.Core.Models.DesignChecks.Restraint.EndFactors;
using ZalroNo.Section.Core.Projections;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// Edits a <see cref="RestraintCondition"/> through the shared
/// <see cref="RestraintConditionProjection"/>. Every field <i>is</i> the
/// condition (RAx, T1, ΔT, R₁–R₃, the aggregate lines, the early-age window, the
/// mechanism); each change is handed to the optional setter.
/// </summary>
public partial class RestraintConditionEditorViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Receives each edited condition. When it is null, edits still update this view model but are
    /// not passed on.
    /// </summary>
    private readonly Action<RestraintCondition>? _setRestraintCondition;

    /// <summary>
    /// The generated RestraintCondition property is the only stored state. Every other value is
    /// derived from it, and every setter replaces it rather than changing it in place.
    /// </summary>
    [Reactive]
    private RestraintCondition _restraintCondition;

    /// <summary>
    /// Returns the projection's shared static list, so every editor instance binds to the same
    /// options.
    /// </summary>
    public IReadOnlyList<RestraintConditionProjection.Option> RestraintOptions
        => RestraintConditionProjection.Options;

    private readonly ObservableAsPropertyHelper<string> _restraintKindKeyHelper;

    public string RestraintKindKey
    {
        // Returns the key that RestraintConditionProjection.KeyOf last computed for the current
        // condition.
        get => _restraintKindKeyHelper.Value;
        set
        {
            // A null key is ignored, so the current condition is kept instead of being passed to
            // FromKey.
            if (value is null) return;
            // FromKey is given the current condition together with the chosen key. Whatever it
            // returns becomes the new condition and refreshes every derived property.
            RestraintCondition = RestraintConditionProjection.FromKey(RestraintCondition, value);
        }
    }

    public IReadOnlyList<RestraintConditionProjection.Option> RestraintMethodologyOptions
        => RestraintConditionProjection.MethodologyOptions;

    private readonly ObservableAsPropertyHelper<string> _restraintMethodologyKeyHelper;

    /// <summary>The methodology picker applies wherever the condition has a
    /// methodology key, except an internally restrained one.</summary>
    [ObservableAsProperty]
    private bool _supportsRestraintMethodology;

    public string RestraintMethodologyKey
    {
        // Returns the key that MethodologyKeyOf last produced, which may be null for conditions
        // without a methodology.
        get => _restraintMethodologyKeyHelper.Value;
        set
        {
            // A null key leaves the condition unchanged, in the same way as RestraintKindKey.
            if (value is null) return;
            RestraintCondition = RestraintConditionProjection.WithMethodology(RestraintCondition, value);
        }
    }

    private readonly ObservableAsPropertyHelper<double> _restraintRAxHelper;

    /// <summary>The edge restraint factor R₍ₐₓ₎; without an EN edge it shows the
    /// EN edge default.</summary>
    public double RestraintRAx
    {
        get => _restraintRAxHelper.Value;
        // Always calls WithRAx, even when the condition has no EN edge. Whatever WithRAx returns
        // replaces the condition.
        set => RestraintCondition = RestraintConditionProjection.WithRAx(RestraintCondition, value);
    }

    // R₁/R₂/R₃ are read through a CIRIA edge; any other condition gives null.
    private readonly ObservableAsPropertyHelper<double?> _restraintR1Helper;

    /// <summary>The CIRIA edge-factor R₁; null when the edge takes none.</summary>
    public double? RestraintR1
    {
        get => _restraintR1Helper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithR1(RestraintCondition, value);
    }

    private readonly ObservableAsPropertyHelper<double?> _restraintR2Helper;

    /// <summary>The CIRIA edge-factor R₂; null when the edge takes none.</summary>
    public double? RestraintR2
    {
        get => _restraintR2Helper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithR2(RestraintCondition, value);
    }

    private readonly ObservableAsPropertyHelper<double?> _restraintR3Helper;

    /// <summary>The CIRIA edge-factor R₃; null when the edge takes none.</summary>
    public double? RestraintR3
    {
        get => _restraintR3Helper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithR3(RestraintCondition, value);
    }

    /// <summary>
    /// True only for an EdgeMechanism whose Edge is a CiriaEdge. For any other condition, including
    /// null, the null-conditional chain makes the test false.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasCiriaEdgeParameters;

    /// <summary>
    /// True only for an EdgeMechanism whose Edge is an EnEdge. It is computed in the same way as
    /// HasCiriaEdgeParameters.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasEnEdgeParameters;

    /// <summary>
    /// True for any condition whose type is RestraintCondition.Restrained, including derived types.
    /// </summary>
    [ObservableAsProperty]
    private bool _isRestrained;

    /// <summary>
    /// True for any EdgeMechanism, whatever kind of edge it holds.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasEdgeParameters;

    /// <summary>
    /// For a condition that is not Restrained, this reads the default age of a freshly built
    /// EndRestrained. The setter still sends the value through WithEarlyAge.
    /// </summary>
    public double RestraintEarlyAgeDays
    {
        get => _restraintEarlyAgeDaysHelper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithEarlyAge(RestraintCondition, value);
    }

    /// <summary>
    /// The field is declared after its property. This is harmless, because every helper is assigned
    /// in the constructor.
    /// </summary>
    private readonly ObservableAsPropertyHelper<double> _restraintEarlyAgeDaysHelper;

    // Shows the T₁ row for an edge mechanism, or for a restrained condition whose end factors are CIRIA.
    [ObservableAsProperty]
    private bool _showsT1Parameter;

    private readonly ObservableAsPropertyHelper<double?> _restraintT1Helper;

    public double? RestraintT1
    {
        get => _restraintT1Helper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithT1(RestraintCondition, value);
    }

    /// <summary>
    /// DeltaTOf decides, for each kind of condition, whether a ΔT exists. A null value means it
    /// does not.
    /// </summary>
    private readonly ObservableAsPropertyHelper<double?> _restraintDeltaTHelper;

    public double? RestraintDeltaT
    {
        get => _restraintDeltaTHelper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithDeltaT(RestraintCondition, value);
    }

    // Shown only for an internally restrained condition.
    [ObservableAsProperty]
    private bool _showsCiriaInternalInputs;

    // Shown only for an end-restrained condition with a CIRIA end.
    [ObservableAsProperty]
    private bool _showsCiriaEndOnsetInputs;

    /// <summary>
    /// Filled by REndOf. It is null when the projection finds no end factor for the condition.
    /// </summary>
    private readonly ObservableAsPropertyHelper<double?> _restraintREndHelper;

    public double? RestraintREnd
    {
        get => _restraintREndHelper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithREnd(RestraintCondition, value);
    }

    public IReadOnlyList<RestraintConditionProjection.Option> RestraintAggregateRockOptions
        => RestraintConditionProjection.AggregateRockOptions;

    public IReadOnlyList<RestraintConditionProjection.Option> RestraintAggregateSandOptions
        => RestraintConditionProjection.AggregateSandOptions;

    /// <summary>
    /// Null when the condition carries no rock aggregate line, as AggregateRockKeyOf decides.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string?> _restraintAggregateRockKeyHelper;

    public string? RestraintAggregateRockKey
    {
        get => _restraintAggregateRockKeyHelper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithAggregateRock(RestraintCondition, value);
    }

    private readonly ObservableAsPropertyHelper<string?> _restraintAggregateSandKeyHelper;

    public string? RestraintAggregateSandKey
    {
        get => _restraintAggregateSandKeyHelper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithAggregateSand(RestraintCondition, value);
    }

    /// <summary>The edge mechanism's T2_degC; null for any other condition.</summary>
    private readonly ObservableAsPropertyHelper<double?> _restraintT2Helper;

    public double? RestraintT2
    {
        get => _restraintT2Helper.Value;
        set => RestraintCondition = RestraintConditionProjection.WithT2(RestraintCondition, value);
    }

    /// <summary>
    /// Text from RowAnnotation, recomputed on every condition change.
    /// </summary>
    [ObservableAsProperty]
    private string _restraintAnnotation;

    /// <summary>
    /// Disposing ends every helper subscription and the forwarding subscription. After that, the
    /// derived properties stop following RestraintCondition.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();

    /// <summary>
    /// Every subscription made in the constructor is added here with DisposeWith.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];

    public RestraintConditionEditorViewModel(
        Action<RestraintCondition>? setRestraintCondition = null)
    {
        // Stored first, although it is only used by the final subscription. That subscription
        // skips the first emission, so the callback never runs during construction.
        _setRestraintCondition = setRestraintCondition;

        // WhenAnyValue emits the current condition as soon as it is subscribed, so each helper has
        // a value before the constructor returns.
        _restraintKindKeyHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.KeyOf)
            .ToProperty(this, x => x.RestraintKindKey)
            .DisposeWith(_subscriptions);

        // Example: an EdgeMechanism whose EnEdge has R_ax 0.5 gives 0.5. A CiriaEdge, any other
        // kind, or null falls back to the R_ax of a default EnEdge.
        _restraintRAxHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is EnEdge en
                ? en.R_ax : new EnEdge().R_ax)
            .ToProperty(this, x => x.RestraintRAx)
            .DisposeWith(_subscriptions);

        // Reads T1_degC from any Restrained condition. Every other condition gives null.
        _restraintT1Helper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.Restrained)?.T1_degC)
            .ToProperty(this, x => x.RestraintT1)
            .DisposeWith(_subscriptions);

        // T2 exists only on an EdgeMechanism, so every other kind gives null.
        _restraintT2Helper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.T2_degC)
            .ToProperty(this, x => x.RestraintT2)
            .DisposeWith(_subscriptions);

        _restraintDeltaTHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.DeltaTOf)
            .ToProperty(this, x => x.RestraintDeltaT)
            .DisposeWith(_subscriptions);

        // Example: an EdgeMechanism with a CiriaEdge shows its R1. An EnEdge or a non-edge
        // condition shows null, and the view can then leave the field empty.
        _restraintR1Helper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is CiriaEdge ce
                ? ce.R1 : null)
            .ToProperty(this, x => x.RestraintR1)
            .DisposeWith(_subscriptions);

        _restraintR2Helper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is CiriaEdge ce
                ? ce.R2 : null)
            .ToProperty(this, x => x.RestraintR2)
            .DisposeWith(_subscriptions);

        _restraintR3Helper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is CiriaEdge ce
                ? ce.R3 : null)
            .ToProperty(this, x => x.RestraintR3)
            .DisposeWith(_subscriptions);

        _hasCiriaEdgeParametersHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is CiriaEdge)
            .ToProperty(this, x => x.HasCiriaEdgeParameters)
            .DisposeWith(_subscriptions);

        _hasEnEdgeParametersHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.EdgeMechanism)?.Edge is EnEdge)
            .ToProperty(this, x => x.HasEnEdgeParameters)
            .DisposeWith(_subscriptions);

        // The ?? fallback applies when the condition is not Restrained. The field then shows the
        // EndRestrained default instead of null, because the property is a non-nullable double.
        _restraintEarlyAgeDaysHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => (c as RestraintCondition.Restrained)?.EarlyAgeCrackingAge_days
                         ?? new RestraintCondition.EndRestrained().EarlyAgeCrackingAge_days)
            .ToProperty(this, x => x.RestraintEarlyAgeDays)
            .DisposeWith(_subscriptions);

        _isRestrainedHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => c is RestraintCondition.Restrained)
            .ToProperty(this, x => x.IsRestrained)
            .DisposeWith(_subscriptions);

        _hasEdgeParametersHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => c is RestraintCondition.EdgeMechanism)
            .ToProperty(this, x => x.HasEdgeParameters)
            .DisposeWith(_subscriptions);

        // The first test covers every edge mechanism. The second covers a Restrained condition
        // whose EndMechanismFactors is a CiriaEnd.
        _showsT1ParameterHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => c is RestraintCondition.EdgeMechanism
                         || c is RestraintCondition.Restrained { EndMechanismFactors: CiriaEnd })
            .ToProperty(this, x => x.ShowsT1Parameter)
            .DisposeWith(_subscriptions);

        // This matches on the End property of EndRestrained, not on EndMechanismFactors. Only
        // end-restrained conditions with a CIRIA end qualify.
        _showsCiriaEndOnsetInputsHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c =>
                c is RestraintCondition.EndRestrained { End: CiriaEnd })
            .ToProperty(this, x => x.ShowsCiriaEndOnsetInputs)
            .DisposeWith(_subscriptions);

        _showsCiriaInternalInputsHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => c is RestraintCondition.InternallyRestrained)
            .ToProperty(this, x => x.ShowsCiriaInternalInputs)
            .DisposeWith(_subscriptions);

        // The projection alone decides when an end factor applies. A null result means no value is
        // shown.
        _restraintREndHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.REndOf)
            .ToProperty(this, x => x.RestraintREnd)
            .DisposeWith(_subscriptions);

        _restraintAggregateRockKeyHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.AggregateRockKeyOf)
            .ToProperty(this, x => x.RestraintAggregateRockKey)
            .DisposeWith(_subscriptions);
        _restraintAggregateSandKeyHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.AggregateSandKeyOf)
            .ToProperty(this, x => x.RestraintAggregateSandKey)
            .DisposeWith(_subscriptions);

        _restraintAnnotationHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.RowAnnotation)
            .ToProperty(this, x => x.RestraintAnnotation)
            .DisposeWith(_subscriptions);

        // May yield null. SupportsRestraintMethodology uses that null to decide whether the picker
        // applies.
        _restraintMethodologyKeyHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(RestraintConditionProjection.MethodologyKeyOf)
            .ToProperty(this, x => x.RestraintMethodologyKey)
            .DisposeWith(_subscriptions);

        // Example: an InternallyRestrained condition gives false even when MethodologyKeyOf
        // returns a key. An EndRestrained condition with a key gives true.
        _supportsRestraintMethodologyHelper = this
            .WhenAnyValue(x => x.RestraintCondition)
            .Select(c => RestraintConditionProjection.MethodologyKeyOf(c) is not null
                         && c is not RestraintCondition.InternallyRestrained)
            .ToProperty(this, x => x.SupportsRestraintMethodology)
            .DisposeWith(_subscriptions);

        // Skip(1) drops the value emitted at subscription, so building the editor does not call
        // the setter. DistinctUntilChanged suppresses a condition equal to the one just forwarded,
        // and Where drops null before the callback is invoked.
        this.WhenAnyValue(x => x.RestraintCondition)
            .Skip(1)
            .DistinctUntilChanged()
            .Where(v => v is not null)
            .Subscribe(v => _setRestraintCondition?.Invoke(v!))
            .DisposeWith(_subscriptions);
    }
}
