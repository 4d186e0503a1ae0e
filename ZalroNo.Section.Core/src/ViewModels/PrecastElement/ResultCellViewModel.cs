namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.Core.PrecastElement;
using static ZalroNo.Section.Core.PrecastElement.MemberGap;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;

/// <summary>
/// Result cell displaying the governing result of the given stage. One per cell of the combined member stage grid.
/// </summary>
public sealed partial class ResultCellViewModel: StageGridCellViewModel
{
    /// <inheritdoc cref="StageGridCellViewModel.StageGridCellViewModel(Stage, StageGridViewModel)" />
    internal ResultCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid) { }

    /// <summary>
    /// Projects the governing result of the stage onto the cell.
    /// </summary>
    /// <param name="governing">Governing result of this stage.</param>
    /// <param name="memberGoverning">The result governing the member as a whole. The Eta-mark references that member-governing result.</param>
    /// <param name="ran">Whether the checks were run.</param>
    /// <param name="waits">Whether the stage waits for its checks to run.</param>
    /// <param name="notRun">Checks that did not run.</param>
    /// <param name="cannotCarry_m">Positions where the member cannot carry the load.</param>
    /// <param name="unanswered">The check left unanswered, or <see langword="null"/>.</param>
    internal void Show(
        DesignCheckResult? governing, DesignCheckResult? memberGoverning,
        bool ran, bool waits,
        ImmutableArray<CheckDidNotRun> notRun,
        ImmutableArray<double>         cannotCarry_m,
        string?                        unanswered)
    {
        // Only gaps that could not be checked count here; any other entries in notRun are ignored
        // for display.
        var couldNot = notRun.Where(gap => gap.CouldNotBeChecked).ToImmutableArray();
        // Only FailsWithoutAFigure sets Qualifier, so it is cleared on every call to stop an
        // earlier qualifier staying on a cell that now has a figure.
        Qualifier = null;

        // This compares identity, not equality: only the very instance that governs the member
        // marks this cell, so an equal result in another stage does not. Null in both never
        // counts.
        HoldsTheGoverning = governing is not null && ReferenceEquals(governing, memberGoverning);
        EtaMark = HoldsTheGoverning
                ? Footnotes.Marks(Footnotes.Governing(governing!).Of(governing!))
                : null;

        // Fallback order: a result shows its eta; otherwise "n/a" if the checks ran, "Waiting" if
        // the stage waits, and "Not run" only when neither holds.
        Percent = governing is not null ? ResultText.Eta(governing) : ran ? "n/a" : waits ? "Waiting" : "Not run";
        Fraction = governing?.Utilization.BarFill ?? 0;
        Name     = governing?.DisplayName ?? "";

        var unbounded = governing?.Utilization as RowUtilization.Unbounded;

        string? description = unbounded is not null
                ? DesignCheckNarrativeProjection.UnboundedReason(unbounded, governing!)
                : null;

        // Null lines are dropped by OfType<string>. The caveat is added only after an unbounded
        // description, and only when it differs from that description, so the same text never
        // shows twice.
        var tooltip = string.Join(Environment.NewLine, new[]
        {
            governing is null ? null : $"{governing.DisplayName}, {ResultText.Clause(governing.Ec2Paragraph)}",
            description,
            description is not null && governing!.Disclosure?.Caveat is { } caveat && caveat != description ? caveat : null,
            couldNot.IsEmpty ? null : PrecastElementCopy.WhyItCouldNotBeCheckedInTheStage(couldNot),
        }
        .OfType<string>());

        // An empty join means nothing to say, which is represented as null.
        Tooltip  = tooltip.Length > 0 ? tooltip : null;

        Fails    = governing?.Status == DesignCheckStatus.Fail;
        Mark     = Fails ? new StatusMark.Fail() : new StatusMark.None();

        IsMeasured = governing is not null;
        // A bar is drawn when there is a result or the checks have not run; a run with no result
        // ("n/a") draws none.
        HasBar     = IsMeasured || !ran;

        Band = governing is null
             ? UtilizationBand.Neutral
             : UtilizationBands.Classify(
                   governing.Status, governing.Utilization, governing.Standing, true, false, UtilizationBands.DefaultWarning);

        // A failing result keeps its own figure. Otherwise at most one override below applies, in
        // this order: cannot carry, unanswered, could not be checked.
        if (Fails) return;

        if (!cannotCarry_m.IsEmpty)
        {
            // This replaces the whole tooltip built above rather than appending to it.
            FailsWithoutAFigure(StageGridCopy.CannotCarryAt(cannotCarry_m), "no solution at this load");
            Tooltip = StageGridCopy.NotSolved(cannotCarry_m);
            return;
        }

        if (unanswered is not null)
        {
            FailsWithoutAFigure(unanswered, "no bending resistance in the fire case");

            // The fire-bending cause is left out because the first tooltip line already states it.
            var otherGaps = couldNot.Where(gap => gap.Cause is not GapCause.NoFireBendingResistance)
                                   .ToImmutableArray();

            Tooltip = string.Join(Environment.NewLine,
                          new[] { $"{unanswered}: {ResultText.NotRunCause(new GapCause.NoFireBendingResistance())}",
                                  otherGaps.IsEmpty ? null : PrecastElementCopy.WhyItCouldNotBeCheckedInTheStage(otherGaps) }
                          .OfType<string>());
            return;
        }
        
        if (!couldNot.IsEmpty)
        {
            // The first gap names the cell, so its Checks must not be empty or the index throws.
            FailsWithoutAFigure(couldNot[0].Checks[0], PrecastElementCopy.CouldNotBeCheckedInTheStage(couldNot[0]));
            Tooltip = PrecastElementCopy.WhyItCouldNotBeCheckedInTheStage(couldNot);
        }
    }

    /// <summary>
    /// Marks the cell failed with no percentage and no bar. It also drops the member-governing
    /// mark, because the name shown is no longer the governing result.
    /// </summary>
    private void FailsWithoutAFigure(string check, string why)
    {
        Fails      = true;
        Mark       = new StatusMark.Fail();
        Percent    = "fails";
        IsMeasured = true;
        HasBar     = false;
        Band       = UtilizationBand.Fail;
        Name       = check;


        HoldsTheGoverning = false;
        EtaMark           = null;
        Qualifier         = why;
    }


    /// <summary>
    /// This stage's bar fill; 0 where no result governs.
    /// </summary>
    [Reactive] private double _fraction;

    /// <summary>
    /// The hover text, or <see langword="null"/> where there is nothing to say.
    /// </summary>
    [Reactive] private string? _tooltip;

    /// <summary>
    /// Whether the stage fails.
    /// </summary>
    [Reactive] private bool _fails;

    /// <summary>
    /// Whether the cell shows a result.
    /// </summary>
    [Reactive] private bool _isMeasured;

    /// <summary>
    /// The utilization band that colours the cell.
    /// </summary>
    [Reactive] private UtilizationBand _band;

    /// <summary>
    /// Whether this cell holds the governing check for the whole member.
    /// </summary>
    [Reactive] private bool _holdsTheGoverning;

    /// <summary>
    /// The mark that references the member-governing check.
    /// </summary>
    [Reactive] private string? _etaMark;

    /// <summary>
    /// The grey qualifier after eta, or <see langword="null"/> where there is nothing to qualify.
    /// </summary>
    [Reactive] private string? _qualifier;

    /// <summary>
    /// The percentage rendering of the result.
    /// </summary>
    [Reactive] private string _percent = "Not run";

    /// <summary>
    /// The name of the governing check, shown below the percentage; empty where no result governs.
    /// </summary>
    [Reactive] private string _name = "";

    /// <summary>
    /// The status mark pinned to this cell. The <see cref="StatusMark.None"/> arm when nothing fails here.
    /// </summary>
    [Reactive] private StatusMark _mark = new StatusMark.None();

    /// <summary>
    /// Whether the cell draws a utilization bar.
    /// </summary>
    [Reactive] private bool _hasBar = true;
}
