using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.UI.Models;
using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.ViewModels.Prestress
{
    /// <summary>
    /// The prestressing strand run — the tendons, their grade, and the release basis.
    ///
    /// Everything here edits prestress-domain state (<c>PrestressingState</c>) or design-check
    /// settings. The strand <i>rows</i> are the shared chained strand state — the same records the
    /// Reinforcement schedule edits, so one strand is visible and editable from both tabs.
    /// </summary>
    public partial class PrestressingViewModel : ValidatableViewModelBase,
                                                 IStrandRowEdits,
                                                 IStrandPatternHost,
                                                 IDisposable
    {
        /// <summary>
        /// The pattern to show — derived from the store's published origin.
        /// </summary>
        [Reactive] private string? _strandRung;
        [Reactive] private string? _strandAlternative;

        /// <summary>The strength at transfer to show: the state's value when transfer is by strength, else the remembered one.</summary>
        private double StrengthAtTransferFor(PrestressingState ps)
        {
            var (byStrength, strength, _) = DecomposeTransfer(ps.TransferBasis);
            return byStrength ? strength : _strengthAtTransferShadow;
        }

        /// <summary>
        /// The basis flag and strength are rebuilt from the current input, while the age at
        /// transfer is carried over from the state unchanged.
        /// </summary>
        private PrestressingState WithTransferByStrength(PrestressingState ps, bool byStrength) =>
            ps with { TransferBasis = ComposeTransfer(byStrength, _strengthAtTransfer.Value, ps.TransferBasis.AgeAtTransfer_days) };

        /// <summary>The duct diameter to show: the state's value for a ducted system, else the remembered one.</summary>
        private double DuctDiameterFor(PrestressingState ps)
        {
            var (kind, ductDiameter) = DecomposeSystem(ps.System);
            // A pre-tensioned system has no duct, so the remembered diameter is shown instead of
            // the state's value.
            return kind != TendonSystemKind.PreTensioned ? ductDiameter : _ductDiameterShadow;
        }

        /// <summary>
        /// The diameter comes from the current input, so switching from pre-tensioned back to a
        /// ducted system restores the last diameter shown.
        /// </summary>
        private PrestressingState WithSystem(PrestressingState ps, TendonSystemKind kind) =>
            ps with { System = ComposeSystem(kind, _ductDiameter.Value) };

        // Steel loss values are inputs anyway, so unlike the other guards these shadows ARE the user's
        // remembered "Manual" value — one slot, written on both directions, not the approximation.
        private double ManualElasticLossFor(PrestressingState ps)
        {
            var (manual, elastic, _) = DecomposeLosses(ps.Losses);
            // Outside manual mode the state holds no user input, so the remembered manual value is
            // shown.
            return manual ? elastic : _manualElasticLossShadow;
        }

        private double ManualTimeDependentLossFor(PrestressingState ps)
        {
            var (manual, _, timeDependent) = DecomposeLosses(ps.Losses);
            // Same rule as the elastic loss: the state's value only in manual mode.
            return manual ? timeDependent : _manualTimeDependentLossShadow;
        }

        /// <summary>
        /// Both loss values are rebuilt from the current inputs whichever way the mode switches, so
        /// the manual pair survives a round trip through computed losses.
        /// </summary>
        private PrestressingState WithManualLosses(PrestressingState ps, bool manual) =>
            ps with { Losses = ComposeLosses(manual, _manualElasticLoss.Value, _manualTimeDependentLoss.Value) };

        private void RememberDuctDiameter((TendonSystemKind kind, double ductDiameter) t)
        {
            // Only a ducted system records its diameter, so whatever a pre-tensioned state carries
            // never overwrites the value restored on switching back.
            if (t.kind != TendonSystemKind.PreTensioned) _ductDiameterShadow = t.ductDiameter;
        }

        private void RememberManualLosses((bool manual, double elastic, double timeDependent) t)
        {
            // Computed losses are never written back, so a calculated result never replaces the
            // remembered manual input; the two shadows change together, only while the mode is
            // manual.
            if (!t.manual) return;
            _manualElasticLossShadow = t.elastic;
            _manualTimeDependentLossShadow = t.timeDependent;
        }

        private void RememberStrengthAtTransfer((bool byStrength, double strength, double age) t)
        {
            // Only the strength basis records a strength, so switching to the other basis and back
            // restores the last strength entered.
            if (t.byStrength) _strengthAtTransferShadow = t.strength;
        }

        /// <summary>
        /// IsPostTensioned depends on the system, so it must be re-announced whenever the system
        /// changes.
        /// </summary>
        private void OnSystemChanged(TendonSystemKind _) =>
            this.RaisePropertyChanged(nameof(IsPostTensioned));

        /// <summary>
        /// Reads the store's current state at call time; the set gives constant-time membership
        /// checks by id.
        /// </summary>
        private IReadOnlySet<Guid> DiscreteStrandIds() =>
            DiscreteStrandsOf(_stateStore.CurrentState.Prestressing).Select(s => s.Id).ToHashSet();

        private ElementKind CurrentStrandKind() =>
            ReinforcementOccupancy.StrandKind(_stateStore.CurrentState.Prestressing.System);

        private IReadOnlyList<StrandState> CurrentDiscreteStrands() =>
            DiscreteStrandsOf(_stateStore.CurrentState.Prestressing);

        /// <summary>Overflow-chip bridge — see <see cref="ValidatableViewModelBase.HasHiddenErrors"/>.</summary>
        private bool HasCoverViolation(bool _) =>
            Strands.Any(r => r.ShowCoverViolationChip);

        /// <summary>The load cases changed — re-resolve the transfer selection.</summary>
        private void OnLoadCasesChanged(ReadOnlyObservableCollection<LoadCaseItemViewModel> _) => ResolveTransferSelection();

        /// <summary>
        /// The store published a strand pattern — the SAME pattern the Reinforcement tab shows,
        /// because there is one pattern per section and two tabs onto it.
        /// </summary>
        private void OnStrandPatternPublished(StrandPatternOrigin.Published? origin)
        {
            // A null origin clears the rung but leaves the alternative at its last value.
            StrandRung = origin?.Rung;
            if (origin is { } shown) StrandAlternative = shown.AlternativeSymbol;
        }

        /// <summary>Subscribe the drag-usage handler.</summary>
        private void SubscribeUsageChanged(Action h) => _patternUsage.UsageChanged += h;

        /// <summary>
        /// The handler must be the same delegate instance that was subscribed, or it stays attached
        /// to the usage source.
        /// </summary>
        private void UnsubscribeUsageChanged(Action h) => _patternUsage.UsageChanged -= h;

        /// <summary>
        /// The derivation of <see cref="StrandPatterns"/> — see <see cref="IStrandPatternHost"/>.
        /// </summary>
        private StrandPatternBand StrandPatternBandFor(
            (MemberType member, GeometryState geometry, PrestressingState prestressing) t,
            string? rung, string? alternative, ImmutableList<SavedStrandPattern> saved, Unit _) =>
            StrandPatternBand.For(t.member, t.geometry, t.prestressing, saved,
                                  (StrandRungChoice)rung, alternative,
                                  _patternUsage is null ? null : _patternUsage.Usage, System.DateTimeOffset.UtcNow);

        private void OnSystemSelectorEnabledChanged(bool _) =>
            this.RaisePropertyChanged(nameof(IsSystemSelectorEnabled));

        /// <summary>
        /// TWO PROJECTIONS, composed — the loss values and the popup content that says where
        /// every number came from. Empty when there is neither a report nor a blocker.
        /// </summary>
        private (PrestressLossProjection projection, PrestressLossPopups popups) LossesOf(
            (PrestressLossReport? report, string? blocker) c) =>
            c.report is { } report
                ? (PrestressLossProjection.FromReport(report), PrestressLossPopupBuilder.Build(report))
                : c.blocker is { } blocker
                    ? (PrestressLossProjection.NotComputable(LossesBlockedBy(blocker)), PrestressLossPopups.Empty)
                    : (PrestressLossProjection.Empty, PrestressLossPopups.Empty);

        /// <summary>
        /// Pull the selection to follow the transfer instant.
        /// </summary>
        private void OnSelectedTransferLoadingChanged(TransferLoading _) => ResolveTransferSelection();

        /// <summary>A transfer load case can be chosen unless the selection is being resolved.</summary>
        private bool CanSelectTransferLoadCase(LoadCaseItemViewModel _) => !_isResolvingTransferSelection;
    }
}
