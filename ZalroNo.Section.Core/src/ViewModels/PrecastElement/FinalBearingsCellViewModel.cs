using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Member;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The beds at both ends, for the stage in which the member is standing on its feet.
///
/// Its own summary is what the two ends name together: whether one sentence says it and
/// whether the ends are stated the same way at all. The two end rows put the end each
/// phrase belongs to on the same line.
///
/// The detail line carries both ends' details separated by a line break.
/// </summary>
public sealed class FinalBearingsCellViewModel : StageGridCellViewModel
{
    internal FinalBearingsCellViewModel(StageGridViewModel grid)
        : base(Stage.FinalLong, grid)
    {
        Left = new FinalBearingEndViewModel(BearingEnd.Left, grid);
        Right = new FinalBearingEndViewModel(BearingEnd.Right, grid);
    }

    public FinalBearingEndViewModel Left { get; }

    public FinalBearingEndViewModel Right { get; }

    private string? _alikeSummary;
    private string _fillSummary = "none";
    private bool _hasNoFill = true;
    private string _alikeDetail = "";
    private string _alikeSupport = "";
    private string _apartSupport = "";

    public string FillSummary
    {
        get => _fillSummary;
        private set => this.RaiseAndSetIfChanged(ref _fillSummary, value);
    }

    public bool HasNoFill
    {
        get => _hasNoFill;
        private set => this.RaiseAndSetIfChanged(ref _hasNoFill, value);
    }

    /// <summary>The ends' summary when they are stated the same way; otherwise <see langword="null"/>.</summary>
    public string? AlikeSummary
    {
        get => _alikeSummary;
        private set => this.RaiseAndSetIfChanged(ref _alikeSummary, value);
    }

    public string AlikeSupport
    {
        get => _alikeSupport;
        private set => this.RaiseAndSetIfChanged(ref _alikeSupport, value);
    }

    public string ApartSupport
    {
        get => _apartSupport;
        private set => this.RaiseAndSetIfChanged(ref _apartSupport, value);
    }

    public string AlikeDetail
    {
        get => _alikeDetail;
        private set => this.RaiseAndSetIfChanged(ref _alikeDetail, value);
    }

    internal void Show(PrecastFinalBearings bearings, GeometryState section)
    {
        // Both ends are shown first, because the summary below compares their freshly set Summary
        // values.
        Left.Show(bearings.Left, section);
        Right.Show(bearings.Right, section);

        FillSummary = StageGridCopy.FillChip(bearings.Left.Fill, bearings.Right.Fill);
        // This follows the chip's own text. The starting values ("none", true) agree with it, so a
        // fresh cell reads the same as one whose ends have no fill.
        HasNoFill = FillSummary == "none";

        // Two ends that are both "Not stated" match as strings, but they are not treated as alike.
        AlikeSummary = Left.Summary == Right.Summary && Left.Summary != "Not stated" ? Left.Summary : null;
        AlikeSupport = StageGridCopy.Material(bearings.Left.Material);
        ApartSupport = StageGridCopy.EachEnd(Left.SupportAlone, Right.SupportAlone);
        // With empty details at both ends, this still holds a line break.
        AlikeDetail = Left.Detail + System.Environment.NewLine + Right.Detail;
    }
}
