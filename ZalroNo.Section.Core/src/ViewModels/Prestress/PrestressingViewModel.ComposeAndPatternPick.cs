/*
 * Converts between the prestressing form's flat fields (kind, duct diameter, flags and values) and
 * the domain's tendon-system, loss and transfer records, and turns strand-pattern picks into state
 * changes. Ladder picks and saved-pattern picks each end in a single DispatchImmediate call on the
 * state store, paired with an edit descriptor naming the pattern. The pattern host interface
 * derives its section from application state and yields null when the member type holds no
 * prestressing steel. Dispose releases the pattern list before the subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Projections;

#nullable enable
using System.Linq;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.UI.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public partial class PrestressingViewModel : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost, IDisposable
{
    /// <summary>
    /// Only a given diameter on a discrete-strand layout changes anything; a null diameter or any
    /// other layout returns the state unchanged.
    /// </summary>
    private static PrestressingState WithDiscreteDiameter(PrestressingState ps, double? diameter)
        => diameter is { } d && ps.Layout is DiscreteStrands discrete ? ps with { Layout = discrete with { IndividualStrandDiameter_mm = d } } : ps;

    /// <summary>
    /// Any kind other than the two post-tensioned ones yields PreTensioned, and the duct diameter
    /// is discarded in that case.
    /// </summary>
    private static TendonSystem ComposeSystem(TendonSystemKind kind, double duct) =>
        kind switch
        {
            TendonSystemKind.PostTensionedBonded   => new TendonSystem.PostTensionedBonded(duct),
            TendonSystemKind.PostTensionedUnbonded => new TendonSystem.PostTensionedUnbonded(duct),
            _                                      => new TendonSystem.PreTensioned()
        };

    /// <summary>
    /// Reverses ComposeSystem; a pre-tensioned system reports a duct diameter of 0.0.
    /// </summary>
    private static (TendonSystemKind Kind, double DuctDiameter_mm) DecomposeSystem(TendonSystem system)
        => system switch
        {
            TendonSystem.PostTensionedBonded bonded => (TendonSystemKind.PostTensionedBonded, bonded.DuctDiameter_mm),
            TendonSystem.PostTensionedUnbonded unbonded => (TendonSystemKind.PostTensionedUnbonded, unbonded.DuctDiameter_mm),
            _ => (TendonSystemKind.PreTensioned, 0.0)
        };

    /// <summary>
    /// When manual is false, both loss values are discarded and the losses become Computed.
    /// </summary>
    private static LossDetermination ComposeLosses(bool manual, double elastic, double timeDependent)
        => manual ? new LossDetermination.ManualOverride(elastic, timeDependent) : new LossDetermination.Computed();

    /// <summary>
    /// When stated is false, only the age survives, so the strength value is discarded.
    /// </summary>
    private static TransferBasis ComposeTransfer(bool stated, double strength_MPa, double age_days)
        => stated ? new TransferBasis.ByStrength(strength_MPa, age_days) : new TransferBasis.ByAge(age_days);

    /// <summary>
    /// The tuple names match DecomposeLosses, but here Manual means a stated strength, Elastic
    /// holds the characteristic strength in MPa and TimeDependent the age in days; ByAge gives
    /// (false, 0.0, age).
    /// </summary>
    private static (bool Manual, double Elastic, double TimeDependent) DecomposeTransfer(TransferBasis basis) =>
        basis.Match(
            age => (false, 0.0, age.AgeAtTransfer_days),
            strength => (true, strength.CharacteristicStrength_MPa, strength.AgeAtTransfer_days));

    /// <summary>
    /// Computed losses map to (false, 0.0, 0.0).
    /// </summary>
    private static (bool Manual, double Elastic, double TimeDependent) DecomposeLosses(LossDetermination losses)
        => losses is LossDetermination.ManualOverride manual
            ? (true, manual.ElasticLoss_MPa, manual.TimeDependentLoss_MPa)
            : (false, 0.0, 0.0);


    /// <summary>
    /// Returns the given error unchanged when the buildability report is empty. Otherwise it
    /// replaces the error with a message about the strands table if any entry is a strand or duct,
    /// else with one about the Reinforcement page.
    /// </summary>
    private string LossesBlockedBy(string error)
    {
        ApplicationState s = _stateStore.CurrentState;

        var report = ReinforcementValidityProvider.ComputeBuildability(
            s.MemberType, s.Reinforcement, s.Prestressing, s.SlabReinforcement, s.Geometry);

        return report.Count == 0
            ? error
            : (report.Any(h => h.Kind is ElementKind.Strand or ElementKind.Duct)
                ? "The strands table above has placement errors. Clear them to compute the losses."
                : "The bars on the Reinforcement page have placement errors. Clear them to compute the losses.");
    }

    public void Dispose()
    {
        Patterns.Dispose();
        _subscriptions.Dispose();
    }

    [ReactiveCommand]
    private void PickStrandRung(SectionPicker.StrandRungRow row)
    {
        StrandRung = row.Rung;
        ApplyStrandSelection();
    }

    [ReactiveCommand]
    private void PickStrandAlternative(SectionPicker.StrandAlternativeRow row)
    {
        StrandAlternative = row.Symbol;
        ApplyStrandSelection();
    }

    /// <summary>
    /// Resolves the current rung and alternative against the catalog profile of the current
    /// geometry. Returns without a state change when there is no catalog, no selected pattern, or
    /// the pick does not resolve on the geometry.
    /// </summary>
    private void ApplyStrandSelection()
    {
        var catalog = ZalroNo.Section.Core.Projections.StrandPatternBand.CatalogProfile(_stateStore.CurrentState.Geometry);

        if (catalog is null)
        {
            // The band is only published under the hollowcore element; nothing to apply against.
            return;
        }

        // A cleared rung removes all strands and the pattern in one edit.
        if (StrandRung is null)
        {
            // A named pattern or a non-empty discrete layout counts as something to remove;
            // otherwise nothing is dispatched.
            bool hadPattern = _stateStore.CurrentState.Prestressing.StrandPattern is not null
                || (_stateStore.CurrentState.Prestressing.Layout as DiscreteStrands) is { IsEmpty: false };

            if (!hadPattern)
            {
                return;
            }

            ApplicationState EmptyStrands(ApplicationState x) => x with { Prestressing = WithDiscreteStrands(x.Prestressing, strands => strands.Clear()) with { StrandPattern = null } };
            _stateStore.DispatchImmediate(
                EditDescriptors.RemoveAllStrands(), EmptyStrands);
            return;
        }

        StrandPatternRef? rung = SectionPicker.StrandLadderStrip.For(
            catalog, StrandRung, StrandAlternative, _stateStore.CurrentState.Prestressing)
            ?.Selected;

        if (rung is null)
        {
            return;
        }

        StrandPatternPick? pick = StrandPatternPick.ResolveOn(_stateStore.CurrentState.Geometry, catalog, rung);

        if (pick is null)
        {
            return;
        }

        ApplicationState SetPattern(ApplicationState x) => x with
        {
            Prestressing = pick.ApplyTo(x.Prestressing)
        };
        _stateStore.DispatchImmediate(
            EditDescriptors.PickStrandPattern(pick.Pattern.Name), SetPattern);
    }

    /// <summary>
    /// DistinctUntilChanged drops an emission whenever the derived section equals the previous one
    /// by its own equality.
    /// </summary>
    IObservable<StrandPatternSection?> IStrandPatternHost.Section =>
        _stateStore.State.Select(SectionForPatterns).DistinctUntilChanged();

    StrandPatternSection? IStrandPatternHost.CurrentSection => SectionForPatterns(_stateStore.CurrentState);

    /// <summary>
    /// When the layout is not discrete, the section's diameter falls back to 15.7.
    /// </summary>
    private static StrandPatternSection? SectionForPatterns(ApplicationState state) =>
        !MemberTypeCapabilities.HoldsPrestressingSteel(state.MemberType) ? null : new StrandPatternSection(
            state.Geometry,
            state.Prestressing,
            StrandPatternStandings.PublishedSentence(state.Prestressing),
            (state.Prestressing.Layout as DiscreteStrands)?.IndividualStrandDiameter_mm ?? 15.7);

    void IStrandPatternHost.ApplySavedPattern(StrandPatternSubset subset)
    {
        ApplicationState ApplyChosen(ApplicationState x) => x with { Prestressing = SavedStrandPatternApply.ApplyTo(subset.Pattern, x.Prestressing, subset.Units, subset.Placement, subset.Anchor) };
        _stateStore.DispatchImmediate(DescriptorFor(subset), ApplyChosen);
    }

    /// <summary>
    /// Add placement always uses the append descriptor. Otherwise, a SavedCovers anchor selects the
    /// anchor descriptor, and any other anchor selects the plain apply descriptor.
    /// </summary>
    private static EditDescriptor DescriptorFor(StrandPatternSubset subset) =>
        subset.Placement == StrandPatternPlacement.Add
            ? EditDescriptors.AppendSavedStrandPattern(subset.Pattern.Name)
            : subset.Anchor is StrandPatternAnchor.SavedCovers
                ? EditDescriptors.AnchorSavedStrandPattern(subset.Pattern.Name)
                : EditDescriptors.ApplySavedStrandPattern(subset.Pattern.Name);
}
