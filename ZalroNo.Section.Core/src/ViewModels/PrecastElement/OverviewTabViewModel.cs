/*
 * Holds the project-wide settings a user edits on the overview tab and the summary line over all
 * members. Each settable property keeps its own backing field and sends a store edit only when the
 * new value differs from the store's current project. Show copies a project back into those fields
 * without passing through the setters, so redisplaying never records an edit. Show also rebuilds
 * the owner lists, the member list and the summary texts from the member tabs it is handed.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.Services;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The project's shared settings — the safety class, the cement class, the free edges, the deflection
/// limits, the permanent factors, the strand cover and spacing check — each edit recorded through the
/// project store, beside the summary of the members' standings and their worst ratio.
/// </summary>
public sealed partial class OverviewTabViewModel : PrecastTabViewModel
{
    /// <summary>
    /// Every setting edit goes through this store, and each setter reads its current project to
    /// decide whether an edit is needed.
    /// </summary>
    private readonly PrecastProjectStore _store;

    public OverviewTabViewModel(PrecastProjectStore store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        Header = "Overview";
        // One humidity cell per stage in Stages.OnTheChain, each given the store so it can record
        // its own edits.
        Humidity = [.. Stages.OnTheChain.Select(stage => new HumidityCellViewModel(stage, store))];
        // The two deflection ratios are seeded here from the store, while the text-backed settings
        // stay empty until the first Show.
        _sagSpanRatio = store.Current.DeflectionLimits.SagSpanRatio;
        _movementSpanRatio = store.Current.DeflectionLimits.MovementSpanRatio;
    }

    /// <summary>
    /// The option's ToString is the choice key, which CementClassValue later matches back to an
    /// option.
    /// </summary>
    public ImmutableArray<BandChoice> CementClassChoices { get; } =
    [
        .. CementClassOption.Offered.Select(offered =>
            new BandChoice(offered.ToString(), PrecastElementCopy.CementClassLabel(offered))),
    ];

    /// <summary>
    /// Filled by Show with the names of members whose creep and shrinkage state their own cement
    /// class.
    /// </summary>
    [Reactive]
    private string? _cementClassOwners;

    public ImmutableArray<BandChoice> FreeEdgesChoices { get; } =
    [
        .. FreeEdgesOption.Offered.Select(offered =>
            new BandChoice(offered.ToString(), PrecastElementCopy.FreeEdgesLabel(offered))),
    ];

    /// <summary>
    /// Filled by Show with the names of members that state their own free edges.
    /// </summary>
    [Reactive]
    private string? _freeEdgesOwners;

    /// <summary>
    /// Set by Show to true when any member's fire setting is PrecastFire.Classed.
    /// </summary>
    [Reactive]
    private bool _showsFire;

    public ImmutableArray<string> SafetyClassCodes => PrecastElementCopy.SafetyClassCodes;

    private string _safetyClassCode = "";

    public string SafetyClassCode
    {
        get => _safetyClassCode;
        set
        {
            // Null is ignored, so a cleared selection never reaches the store.
            if (value is null || value == _safetyClassCode) { return; }

            _ = this.RaiseAndSetIfChanged(ref _safetyClassCode, value);

            // When Show has already written the same code, the store holds it too and no duplicate
            // edit is recorded.
            if (_store.Current.DesignCode.SafetyClassCode != value)
            {
                _store.Edit(EditDescriptors.SetPrecastSafetyClass(value),
                    project => project.WithSafetyClass(value));
            }
        }
    }

    public ImmutableArray<HumidityCellViewModel> Humidity { get; }

    private string? _cementClassValue;

    public string? CementClassValue
    {
        get => _cementClassValue;
        set
        {
            if (value is null || value == _cementClassValue) { return; }

            _ = this.RaiseAndSetIfChanged(ref _cementClassValue, value);

            // Single throws when the key matches no offered option, so only keys built from
            // CementClassChoices are valid here.
            var chosen = CementClassOption.Offered.Single(offered => offered.ToString() == value);
            if (_store.Current.CementClass != chosen)
            {
                _store.Edit(EditDescriptors.SetPrecastCementClass(PrecastElementCopy.CementClassLabel(chosen)),
                    project => project.WithCementClass(chosen));
            }
        }
    }

    private string? _freeEdgesValue;

    public string? FreeEdgesValue
    {
        get => _freeEdgesValue;
        set
        {
            if (value is null || value == _freeEdgesValue) { return; }

            _ = this.RaiseAndSetIfChanged(ref _freeEdgesValue, value);

            // As with the cement class, the key must be the ToString of exactly one offered
            // option.
            var chosen = FreeEdgesOption.Offered.Single(offered => offered.ToString() == value);
            if (_store.Current.FreeEdges != chosen)
            {
                _store.Edit(EditDescriptors.SetPrecastFreeEdges(PrecastElementCopy.FreeEdgesLabel(chosen)),
                    project => project.WithFreeEdges(chosen));
            }
        }
    }

    private double _sagSpanRatio;

    public double SagSpanRatio
    {
        get => _sagSpanRatio;
        set
        {
            // The ratio is a double and is not null-checked; equality alone stops repeated edits.
            if (value == _sagSpanRatio) { return; }

            _ = this.RaiseAndSetIfChanged(ref _sagSpanRatio, value);

            if (_store.Current.DeflectionLimits.SagSpanRatio != value)
            {
                // The new limits keep the movement ratio from the project the edit is applied to,
                // so only the sag ratio changes.
                _store.Edit(EditDescriptors.SetPrecastSagLimit(DeflectionLimitCopy.Limit(value)),
                    project => project.WithDeflectionLimits(new DeflectionLimits(value, project.DeflectionLimits.MovementSpanRatio)));
            }
        }
    }

    private double _movementSpanRatio;

    public double MovementSpanRatio
    {
        get => _movementSpanRatio;
        set
        {
            if (value == _movementSpanRatio) { return; }

            _ = this.RaiseAndSetIfChanged(ref _movementSpanRatio, value);

            if (_store.Current.DeflectionLimits.MovementSpanRatio != value)
            {
                // Mirrors the sag edit: the sag ratio is carried over from the project being
                // edited.
                _store.Edit(EditDescriptors.SetPrecastMovementLimit(DeflectionLimitCopy.Limit(value)),
                    project => project.WithDeflectionLimits(new DeflectionLimits(project.DeflectionLimits.SagSpanRatio, value)));
            }
        }
    }

    private string _permanentFactorsValue = "";

    public string PermanentFactorsValue
    {
        get => _permanentFactorsValue;
        set
        {
            if (value is null || value == _permanentFactorsValue) { return; }

            _ = this.RaiseAndSetIfChanged(ref _permanentFactorsValue, value);

            // Enum.Parse throws on a name that is not a PermanentFactors member, so the value must
            // come from Show or from the enum's own names.
            var chosen = Enum.Parse<ZalroNo.Section.Member.PermanentFactors>(value);
            if (_store.Current.PermanentFactors != chosen)
            {
                _store.Edit(EditDescriptors.SetPrecastPermanentFactors(
                        PrecastElementCopy.PermanentFactorsChoice(chosen).ToLowerInvariant()),
                    project => project.WithPermanentFactors(chosen));
            }
        }
    }

    private string _strandCoverAndSpacingValue = "";

    public string StrandCoverAndSpacingValue
    {
        get => _strandCoverAndSpacingValue;
        set
        {
            if (value is null || value == _strandCoverAndSpacingValue) { return; }

            _ = this.RaiseAndSetIfChanged(ref _strandCoverAndSpacingValue, value);

            // Only the exact text "Checked" turns the check on; any other non-null text turns it
            // off.
            var checks = value == "Checked";
            if (_store.Current.ChecksStrandCoverAndSpacing != checks)
            {
                _store.Edit(EditDescriptors.SetPrecastStrandCoverAndSpacing(checks),
                    project => project.WithStrandCoverAndSpacing(checks));
            }
        }
    }

    [Reactive]
    private string _permanentBasis = "";

    [Reactive]
    private string _gammaD = "";

    [Reactive]
    private string _memberCount = "";

    [Reactive]
    private string _summaryFails = "";

    [Reactive]
    private string _summary = "";

    [Reactive]
    private string _statusCounts = "";

    [Reactive]
    private ImmutableArray<MemberTabViewModel> _members = ImmutableArray<MemberTabViewModel>.Empty;

    /// <summary>
    /// Written through the backing fields with explicit property names, so the view refreshes while
    /// the setters and their store edits are skipped.
    /// </summary>
    public void Show(PrecastProject project, ImmutableArray<MemberTabViewModel> members)
    {
        _ = this.RaiseAndSetIfChanged(ref _safetyClassCode, project.DesignCode.SafetyClassCode, nameof(SafetyClassCode));

        _ = this.RaiseAndSetIfChanged(ref _permanentFactorsValue, project.PermanentFactors.ToString(), nameof(PermanentFactorsValue));

        _ = this.RaiseAndSetIfChanged(ref _strandCoverAndSpacingValue, project.ChecksStrandCoverAndSpacing ? "Checked" : "Off", nameof(StrandCoverAndSpacingValue));

        PermanentBasis = PrecastElementCopy.PermanentBasis(project.PermanentFactors);
        GammaD = PrecastElementCopy.GammaD(project.Basis);
        MemberCount = PrecastElementCopy.Members(project.Members.Count);

        ShowsFire = project.Members.Any(member => member.Fire is PrecastFire.Classed);

        foreach (var cell in Humidity) { cell.Show(project); }

        // A project with no cement class shows no selection.
        _ = this.RaiseAndSetIfChanged(ref _cementClassValue, project.CementClass?.ToString(), nameof(CementClassValue));

        _ = this.RaiseAndSetIfChanged(ref _sagSpanRatio, project.DeflectionLimits.SagSpanRatio, nameof(SagSpanRatio));

        _ = this.RaiseAndSetIfChanged(ref _movementSpanRatio, project.DeflectionLimits.MovementSpanRatio, nameof(MovementSpanRatio));
        // NotStated maps to null, leaving the choice empty rather than matching an offered option.
        _ = this.RaiseAndSetIfChanged(ref _freeEdgesValue, project.FreeEdges == PrecastFreeEdges.NotStated
            ? null
            : project.FreeEdges.ToString(), nameof(FreeEdgesValue));

        var cementOwnerNames = new System.Collections.Generic.List<string>();
        cementOwnerNames.AddRange(project.Members
            .Where(member => member.CreepShrinkage.CementClass is not null)
            .Select(member => member.Name));
        CementClassOwners = PrecastElementCopy.StatingTheirOwn(cementOwnerNames);

        var freeEdgesOwnerNames = new System.Collections.Generic.List<string>();
        freeEdgesOwnerNames.AddRange(project.Members
            .Where(member => member.FreeEdges != PrecastFreeEdges.NotStated)
            .Select(member => member.Name));
        FreeEdgesOwners = PrecastElementCopy.StatingTheirOwn(freeEdgesOwnerNames);

        // The member list is replaced only when its items differ, so an unchanged list raises no
        // change notification.
        if (!Members.SequenceEqual(members))
        {
            Members = members;
        }

        SummaryFails = PrecastElementCopy.OverviewSummaryFails(members.Select(member => member.Standing.Verdict))
            ?? "";
        // Members with no worst ratio are dropped, the rest are sorted by ratio from highest, and
        // the first is taken; the cast to a nullable tuple makes FirstOrDefault give null when no
        // member has a ratio.
        var summary = PrecastElementCopy.OverviewSummary(members.Select(member => member.Standing.Verdict),
            members.Select(member => (Worst: WorstOf(member), member.Header))
                    .Where(entry => entry.Worst is not null)
                    .OrderByDescending(entry => entry.Worst)
                    .Select(entry => ((RowUtilization, string)?)(entry.Worst!, entry.Header)).FirstOrDefault());
        // When both texts are non-empty the summary is prefixed with a comma and space so it reads
        // on after the fails text, for example ", worst text" after "1 fails"; otherwise it stands
        // alone.
        Summary = SummaryFails.Length > 0 && summary.Length > 0 ? $", {summary}" : summary;
        // Passing null asks for the verdict counts alone, without a worst-member entry.
        var statusCounts = PrecastElementCopy.OverviewSummary(members.Select(member => member.Standing.Verdict), null);
        StatusCounts = SummaryFails.Length > 0 && statusCounts.Length > 0 ? $", {statusCounts}" : statusCounts;
    }

    /// <summary>
    /// Uses the member tab's own standing and the lead row of its table.
    /// </summary>
    private static RowUtilization? WorstOf(MemberTabViewModel member) => WorstOf(member.Standing, member.Table.Lead);

    /// <summary>
    /// The member's worst ratio, read off the lead row of the member's own table. Null when the standing
    /// is missing, not measured or does not lead with its figure, when there is no lead row, or when the
    /// lead row passes on another basis.
    /// </summary>
    internal static RowUtilization? WorstOf(MemberVerdictSurface? standing, GoverningRowViewModel? lead)
    {
        // Any single failing condition returns null, and such members are then left out of the
        // worst-ratio search in Show.
        if (standing is null || !standing.IsMeasured || !standing.LeadsWithItsFigure
            || lead is null || lead.PassesOnAnotherBasis)
        {
            return null;
        }
        return lead.Check.Utilization;
    }
}
