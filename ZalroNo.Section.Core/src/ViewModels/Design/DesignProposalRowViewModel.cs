using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.UI.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI;
using Splat;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// One ranked proposal as a bindable row, built from a projected <see cref="DesignProposalRow"/>.
/// </summary>
public partial class DesignProposalRowViewModel : ReactiveUI.ReactiveObject, System.IDisposable, ZalroNo.UI.INotifyDisposed
{
    [Reactive]
    private int? _rank;

    [Reactive]
    private DesignProposal _proposal;

    [Reactive]
    private CalcExpr _priced;

    [Reactive]
    private DesignObjective _objective;

    [Reactive]
    private ProposalFigureDelta? _baselineDelta;

    [Reactive]
    private DesignCheckRun? _baselineVerification;

    [Reactive]
    private ImmutableList<ProposalQuantityFigure> _headline;

    [Reactive]
    private ImmutableList<ProposalQuantityFigure> _secondaryQuantities;

    [Reactive]
    private bool _isProvisional;

    [Reactive]
    private bool _isApplied;

    [Reactive]
    private string _differenceFromCurrent;

    [Reactive]
    private DesignProposal _current;

    [Reactive]
    private bool _sectionWasFree;

    [Reactive]
    private bool _isCurrent;

    [Reactive]
    private bool _isOpen;

    [Reactive]
    private bool _isShown;

    [Reactive]
    private SectionResize _resize;

    private MaterialRateResolution _rates;

    private bool _disposed;

    /// <summary>
    /// Assigning the backing fields directly raises no change notifications while the row is built.
    /// </summary>
    public DesignProposalRowViewModel(DesignProposalRow row)
    {
        // Id is set only here and UpdateFrom never changes it, so it stays fixed for the life of
        // the row.
        Id = row.Id;
        _rank = row.Rank;
        _proposal = row.Proposal;
        _priced = row.Priced;
        _objective = row.Objective;
        _baselineDelta = row.BaselineDelta;
        _baselineVerification = row.BaselineVerification;
        _headline = row.Headline;
        _secondaryQuantities = row.Secondary;
        _isProvisional = row.IsProvisional;
        _isApplied = row.IsApplied;
        _differenceFromCurrent = row.DifferenceFromCurrent;
        _current = row.Current;
        _sectionWasFree = row.SectionWasFree;
        _isCurrent = row.IsCurrent;
        _isOpen = row.IsOpen;
        _isShown = row.IsShown;
        _resize = row.Resize;
        _rates = row.Rates;
    }

    #region Identity

    /// <summary>The row's identity.</summary>
    public Guid Id { get; }

    #endregion

    #region Rebind

    /// <summary>
    /// Re-points this row's projected fields at a freshly projected row, so a matching row is refreshed in
    /// place rather than replaced.
    /// </summary>
    /// <remarks>
    /// <c>RaisePropertyChanged(string.Empty)</c> is ReactiveUI's "all properties changed" sentinel: one
    /// notification lets a bound row re-read every derived figure, including those computed from the
    /// rates this refresh just installed.
    /// </remarks>
    public void UpdateFrom(DesignProposalRow row)
    {
        // The setters raise per-property changes one at a time, so a handler fired partway sees a
        // mix of old and new fields until the final notification.
        Rank = row.Rank;
        Proposal = row.Proposal;
        Priced = row.Priced;
        Objective = row.Objective;
        BaselineDelta = row.BaselineDelta;
        BaselineVerification = row.BaselineVerification;
        Headline = row.Headline;
        SecondaryQuantities = row.Secondary;
        IsProvisional = row.IsProvisional;
        IsApplied = row.IsApplied;
        DifferenceFromCurrent = row.DifferenceFromCurrent;
        Current = row.Current;
        SectionWasFree = row.SectionWasFree;
        IsCurrent = row.IsCurrent;
        IsOpen = row.IsOpen;
        IsShown = row.IsShown;
        Resize = row.Resize;
        // _rates is a plain field, so this assignment raises no notification. Comparison and
        // InputFactors read it, and they refresh only through the blanket notification below,
        // which must stay after this line.
        _rates = row.Rates;

        this.RaisePropertyChanged(string.Empty);
    }

    #endregion

    #region The Section Preview Text And Figures

    public string LayoutDescription => Proposal.Candidate.LayoutDescription;

    public string BarsLine => Proposal.Candidate.Layout.Bars;

    /// <summary>The size line under the bars. Only a free section carries one.</summary>
    public string SecondLine => ProposalRowCopy.SecondLine(Proposal.Candidate.Layout, SectionWasFree
        ? SectionResize.SizeOf(Proposal.Candidate.Geometry)
        : null);

    /// <summary>
    /// The tag badge. <c>APPLIED</c> takes precedence over <c>CURRENT</c>.
    /// </summary>
    public string? Tag => IsApplied
        ? "APPLIED"
        : (IsCurrent ? "CURRENT" : null);

    /// <summary>
    /// Every headline and secondary figure whose objective is steel mass, cost or CO2.
    /// </summary>
    public ImmutableList<ProposalQuantityFigure> Figures => Headline
        .Concat(SecondaryQuantities)
        .Where(figure => figure.Objective is
            DesignObjective.SteelMass or DesignObjective.Cost or DesignObjective.Co2)
        .ToImmutableList();

    /// <summary>
    /// The governing check line.
    /// </summary>
    public string GovernsDisplay
    {
        get
        {
            return ProposalRowCopy.Governs(GoverningCheckDisplay);
        }
    }

    /// <summary>
    /// The comparison table's rows, priced under this row's rates (<see cref="_rates"/>).
    /// </summary>
    public ProposalComparison Comparison => ProposalComparisonProjection
        .Of(Proposal, Current, BaselineVerification, _rates, SectionWasFree, IsCurrent || IsApplied);

    #endregion

    #region The Comparison Table

    /// <summary>
    /// The <c>P1</c>/<c>P2</c>/<c>P3</c> column label, by rank.
    /// </summary>
    public string ProposalColumn => ProposalRowCopy.ProposalColumn(Rank);

    /// <summary>Apply is offered only on a settled row that is neither applied nor current.</summary>
    public bool CanBeApplied => !IsApplied && !IsCurrent && !IsProvisional;

    public string ApplyNote => ProposalRowCopy.ApplyNote(Resize);

    public ProposalSectionPreview Preview => ProposalSectionPreview.Of(Proposal);

    #endregion

    #region The Objective Figure And Verification Header

    public double ObjectiveValue => Priced.Value;

    /// <summary>
    /// The row's comparative figure against the baseline; null while there is none.
    /// </summary>
    public string? DeltaDisplay => BaselineDelta?.Display;

    /// <summary>An improvement is the one direction that earns the green.</summary>
    public bool IsImprovementOverBaseline => BaselineDelta?.Fraction.Value is < 0d;

    public double MaxUtilization => Proposal.MaxUtilization;

    public string MaxUtilizationDisplay => Expr.FormatPercentText(MaxUtilization);

    public double UtilizationBarWidth => RowUtilization.BarFillOf(MaxUtilization);

    /// <summary>
    /// The default amber threshold is 0.85. For example, a maximum utilization of 0.9 falls past
    /// it.
    /// </summary>
    private double _utilizationWarningThreshold = UtilizationBands.DefaultWarning;

    /// <summary>
    /// The amber threshold. Setting it re-raises <see cref="Band"/>.
    /// </summary>
    public double UtilizationWarningThreshold
    {
        get => _utilizationWarningThreshold;
        set
        {
            this.RaiseAndSetIfChanged(ref _utilizationWarningThreshold, value);
            // Band is raised on every set, even when RaiseAndSetIfChanged found the value
            // unchanged and raised nothing.
            this.RaisePropertyChanged(nameof(Band));
        }
    }

    /// <summary>
    /// The utilization band for a passing proposal, against <see cref="UtilizationWarningThreshold"/>.
    /// </summary>
    public UtilizationBand Band => UtilizationBands.OfAPassingProposal(MaxUtilization, UtilizationWarningThreshold);

    public DesignCheckType? GoverningCheck => Proposal.GoverningCheck;

    public string GoverningCheckDisplay =>
        Proposal.Verification.Results.FirstOrDefault(r => r.CheckType == GoverningCheck)?.DisplayName
        ?? GoverningCheck.ToString();

    #endregion

    #region The Input Factor Popups

    /// <summary>
    /// The inputs this candidate's objective was priced with, under this row's rates (<see cref="_rates"/>).
    /// </summary>
    public IReadOnlyList<ProposalInputRow> InputFactors => Objective.PricedInputs(_rates);

    /// <summary>False when there are no input factors to show.</summary>
    public bool HasInputFactors => InputFactors.Count != 0;

    /// <summary>
    /// The derivation behind this row's objective figure (<see cref="Priced"/>).
    /// </summary>
    public PopupContent ObjectiveContent
    {
        get
        {
            List<ZalroNo.UI.Models.CalculationStep> steps = [.. PopupBuilder.DerivationSteps(Priced.Expr)];
            // A priced expression that yields no derivation steps still gets one step, with an
            // empty title and the whole derivation. This keeps steps[0] below always present.
            if (steps.Count == 0)
                steps.Add(new(string.Empty, Priced.Expr.ToDerivation()));
            // Only the first step is flagged as the first section. The record copy is needed
            // because steps are replaced, not mutated.
            steps[0] = steps[0] with { IsFirstSection = true };
            return new PopupContent(
                "", "", "", "",
                [],
                [.. steps]);
        }
    }

    #endregion

    #region The Before/After Check Comparison

    /// <summary>
    /// Baseline against this candidate, every activated check.
    /// </summary>
    public ImmutableList<ProposalCheckComparisonRow> BeforeAfterChecks => BuildComparison();

    private ImmutableList<ProposalCheckComparisonRow> BuildComparison()
    {
        // ToDictionary throws if two baseline results share a check type, so the baseline must
        // hold each type at most once. With no baseline run the lookup is empty.
        var baselineByType = BaselineVerification?.Results.ToDictionary(r => r.CheckType)
            ?? new Dictionary<DesignCheckType, DesignCheckResult>();

        // Rows follow the order of the proposal's results. Checks that are not activated are
        // dropped even when the baseline has them.
        return Proposal.Verification.Results
            .Where(r => r.IsActivated)
            .Select(r =>
            {
                // A check absent from the baseline leaves baseline null, so the row shows a null
                // status and "-" for utilization.
                baselineByType.TryGetValue(r.CheckType, out var baseline);
                return new ProposalCheckComparisonRow(
                    r.CheckType,
                    r.DisplayName,
                    r.Ec2Paragraph,
                    r.Status,
                    ResultText.Eta(r),
                    baseline?.Status,
                    baseline is null ? "-" : ResultText.Eta(baseline));
            })
            .ToImmutableList();
    }

    #endregion

    #region Lifetime

    /// <summary>
    /// Raised once, when the row is disposed.
    /// </summary>
    public event EventHandler? Disposed;

    public void Dispose()
    {
        // A second Dispose returns early, so Disposed fires at most once.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        Disposed?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
