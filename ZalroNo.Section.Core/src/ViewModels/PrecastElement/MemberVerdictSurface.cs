using System.Linq;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Everything a surface asks of a member's standing, folded once into the shape it asks for.
/// </summary>
public sealed record MemberVerdictSurface(
    MemberVerdict Verdict, string Status, bool StatusFails, string Headline, string Line, string Detail,
    string Reason, string GovernsNote, bool Fails, bool Passes, bool IsMeasured,
    FamilyFigure Shear, FamilyFigure EndZone, FamilyFigure Bending, FamilyFigure Stresses,
    FamilyFigure Fire, FamilyFigure Detailing, string FinalCamber, SectionPicker.RungStanding Rung)
{
    /// <summary>
    /// Mark, TabWord, IsRunning, IsWaiting and LeadsWithItsFigure all read from this, and Keeping
    /// never replaces it.
    /// </summary>
    public MemberVerdict Verdict { get; init; } = Verdict;

    /// <summary>The table's line, in words.</summary>
    public string Status { get; init; } = Status;

    /// <summary>
    /// Whether <see cref="Status"/> is a failure -- so a surface weights it apart without
    /// restating the verdict's cases to ask one yes/no.
    /// </summary>
    public bool StatusFails { get; init; } = StatusFails;

    public string Headline { get; init; } = Headline;
    public string Line { get; init; } = Line;
    public string Detail { get; init; } = Detail;

    /// <summary>The verdict's reason, in words.</summary>
    public string Reason { get; init; } = Reason;

    /// <summary>'Not the governing result: …' beside the drawing -- the same word everywhere.</summary>
    public string GovernsNote { get; init; } = GovernsNote;

    /// <summary>
    /// Narrower than StatusFails. A refused member has StatusFails true but Fails false.
    /// </summary>
    public bool Fails { get; init; } = Fails;
    public bool Passes { get; init; } = Passes;

    /// <summary>True where the figures were measured: a member that failed or passed, or one waiting after it ran.</summary>
    public bool IsMeasured { get; init; } = IsMeasured;

    /// <summary>
    /// Keeping replaces these six as a set, together with the camber pair.
    /// </summary>
    public FamilyFigure Shear { get; init; } = Shear;
    public FamilyFigure EndZone { get; init; } = EndZone;
    public FamilyFigure Bending { get; init; } = Bending;
    public FamilyFigure Stresses { get; init; } = Stresses;
    public FamilyFigure Fire { get; init; } = Fire;
    public FamilyFigure Detailing { get; init; } = Detailing;

    /// <summary>
    /// The camber at the member's final age -- "beyond L/50" where it is out of reach, "-" while
    /// the check is in flight or the member waits, and "not run" against a member otherwise
    /// without one.
    /// </summary>
    public string FinalCamber { get; init; } = FinalCamber;

    /// <summary>
    /// Where the member stands on the section picker's ladder.
    /// </summary>
    public SectionPicker.RungStanding Rung { get; init; } = Rung;

    /// <summary>
    /// Folds a <see cref="MemberStanding"/> into a surface.
    /// </summary>
    public static MemberVerdictSurface Of(MemberStanding standing)
    {
        System.ArgumentNullException.ThrowIfNull(standing);

        var verdict = standing.Verdict;
        var families = standing.Families;

        // Waiting counts as measured only when the checks already ran once. Any verdict case not
        // listed here throws rather than defaulting, so a new MemberVerdict case must be added
        // here, in TabWord and in RungOf.
        var measured = verdict switch
        {
            MemberVerdict.Fails or MemberVerdict.Passes => true,
            MemberVerdict.Waiting => standing.Ran,
            MemberVerdict.Running or MemberVerdict.Cancelled or MemberVerdict.NotRun
                or MemberVerdict.Refused or MemberVerdict.Stopped => false,

            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(verdict),
        };

        // Both this and waiting feed each FamilyFigure and turn a missing camber into "-" rather
        // than "not run".
        var underway = verdict is MemberVerdict.Running;
        var waiting = verdict is MemberVerdict.Waiting;
        // A family's entry here takes priority over the verdict-wide fallback in figure.
        var awaits = families.Awaits;

        // The family's own awaited input wins. Failing that, a fallback comes from AwaitedBefore
        // only while unmeasured, so a measured figure with nothing awaited carries null. Gaps
        // flagged CouldNotBeChecked are left out of the not-run count but still listed by
        // WithGaps. Any gap kind other than the two matched throws.
        FamilyFigure figure(FamilyFigure view, CheckFamily family, AwaitedInput waitsFor) => view
            .Awaiting(waitsFor ?? (measured ? null : PrecastElementCopy.AwaitedBefore(verdict, family)))
            .NotRunHere(
                // The checks that did not run in this family, counted once per name however many
                // cuts share them.
                standing.Gaps
                    .OfType<MemberGap.CheckDidNotRun>()
                    .Where(gap => !gap.CouldNotBeChecked)
                    .SelectMany(gap => gap.In(family))
                    .Distinct()
                    .Count(),
            // A gap bears on a family if it was in it, or if the cut that never solved affects it.
            [.. standing.Gaps
                .Where(gap => gap switch
                {
                    MemberGap.CheckDidNotRun d => d.In(family).Any(),
                    MemberGap.SectionsDidNotSolve s => s.Affects.Has(family),
                    _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(gap),
                })
                .Select(PrecastElementCopy.Gap)]);

        // With no camber figure, FinalCamber reads "-" while running or waiting and "not run"
        // otherwise, including for a verdict that failed or passed.
        return new MemberVerdictSurface(
            Verdict: verdict,

            Status: PrecastElementCopy.StatusOf(verdict),
            StatusFails: verdict is MemberVerdict.Fails or MemberVerdict.Refused,
            Headline: PrecastElementCopy.Verdict(verdict),
            Line: PrecastElementCopy.VerdictLine(verdict),
            Detail: PrecastElementCopy.VerdictDetail(verdict),
            Reason: PrecastElementCopy.VerdictReason(verdict),

            // A failure owns the reading plainly, and speaks none of it twice.
            GovernsNote: verdict is MemberVerdict.Fails ? null : PrecastElementCopy.OverviewNote(standing),
            Fails: verdict is MemberVerdict.Fails,
            Passes: verdict is MemberVerdict.Passes,
            IsMeasured: measured,

            Shear: figure(FamilyFigure.Of(families.Shear, families.Gaps.Shear,
                                          families.Absences.Shear, measured, underway, waiting),
                          new CheckFamily.Shear(), awaits.Shear),
            EndZone: figure(FamilyFigure.Of(families.EndZone, families.Gaps.EndZone,
                                            families.Absences.EndZone, measured, underway, waiting),
                            new CheckFamily.EndZone(), awaits.EndZone),
            Bending: figure(FamilyFigure.Of(families.Bending, families.Gaps.Bending,
                                            families.Absences.Bending, measured, underway, waiting),
                            new CheckFamily.Bending(), awaits.Bending),
            Stresses: figure(FamilyFigure.Of(families.Stresses, families.Gaps.Stresses,
                                             families.Absences.Stresses, measured, underway, waiting),
                             new CheckFamily.Stresses(), awaits.Stresses),
            Fire: figure(FamilyFigure.Of(families.Fire, families.Gaps.Fire,
                                         families.Absences.Fire, measured, underway, waiting),
                         new CheckFamily.Fire(), awaits.Fire),

            // Detailing also reads whether the strands are accepted as placed.
            Detailing: figure(FamilyFigure.OfDetailing(families.Detailing, families.Gaps.Detailing,
                                                       families.Absences.Detailing, measured, underway,
                                                       families.AcceptsTheStrandsAsPlaced, waiting),
                              new CheckFamily.Detailing(), awaits.Detailing),

            FinalCamber: standing.FinalCamber_mm is double camber ? standing.FinalCamberIsBeyondReach
                                                                                       ? "beyond L/50" : PrecastElementCopy.Camber(camber) : underway ? "-" : waiting ? "-" : "not run",
            Rung: RungOf(standing))
        {
            // These two are not positional parameters, so they are set here.
            // FinalCamberIsBeyondReach must agree with the "beyond L/50" text chosen above,
            // because the tooltip reads the flag, not the text.
            CannotCarry = PrecastElementCopy.CannotCarry(standing),
            FinalCamberIsBeyondReach = standing.FinalCamberIsBeyondReach,
        };
    }

    /// <summary>
    /// A surface with every family's measurement kept from <paramref name="settled"/>, everything
    /// a measurement does not decide left as this one has it.
    /// </summary>
    public MemberVerdictSurface Keeping(MemberVerdictSurface settled)
    {
        System.ArgumentNullException.ThrowIfNull(settled);

        // The verdict and the words drawn from it stay as this one has them: Verdict, Status,
        // Headline, Reason, GovernsNote, Rung and CannotCarry. Only the figures come from the
        // settled surface.
        return this with
        {
            Shear = settled.Shear,
            EndZone = settled.EndZone,
            Bending = settled.Bending,
            Stresses = settled.Stresses,
            Fire = settled.Fire,
            Detailing = settled.Detailing,

            // The camber is a figure too, kept with the rest.
            FinalCamber = settled.FinalCamber,
            FinalCamberIsBeyondReach = settled.FinalCamberIsBeyondReach
        };
    }

    /// <summary>
    /// The member's status mark, read from <see cref="Verdict"/>.
    /// </summary>
    public StatusMark Mark => MemberStatusMark.Of(Verdict);

    /// <summary>
    /// The member's word on the table: <see cref="Status"/> where the member never ran, was
    /// refused, stopped, or cancelled, and null otherwise.
    /// </summary>
    public string TabWord => Verdict switch
    {
        MemberVerdict.Running or MemberVerdict.Fails or MemberVerdict.Waiting or MemberVerdict.Passes => null,

        MemberVerdict.NotRun or MemberVerdict.Refused or MemberVerdict.Stopped or MemberVerdict.Cancelled => Status,

        var verdict => throw new System.Runtime.CompilerServices.SwitchExpressionException(verdict),
    };

    /// <summary>True while the member's checks are in flight.</summary>
    public bool IsRunning => Verdict is MemberVerdict.Running;

    /// <summary>True while the member is waiting on an input rather than running.</summary>
    public bool IsWaiting => Verdict is MemberVerdict.Waiting;

    /// <summary>
    /// The headline's lead when the member cannot carry what it is asked to, or null where there
    /// is nothing for the headline to mean by one.
    /// </summary>
    public CauseLead CannotCarry { get; init; }

    /// <summary>
    /// Set only through the initializer or a with-expression, and always alongside FinalCamber.
    /// </summary>
    public bool FinalCamberIsBeyondReach { get; init; }

    /// <summary>
    /// Null unless the camber is beyond reach, so the surface shows a tooltip only on the "beyond
    /// L/50" text.
    /// </summary>
    public string FinalCamberTooltip => FinalCamberIsBeyondReach
        ? "Beyond L/50 the deflection is outside what this calculation can state. The member fails " +
          "before it gets there."
        : null;

    /// <summary>
    /// False only for a failure with nothing to name: no equilibrium, no bending resistance, or
    /// not checked.
    /// </summary>
    public bool LeadsWithItsFigure => Verdict is not MemberVerdict.Fails { Why:
        FailsOn.NoEquilibrium or FailsOn.NoBendingResistance or FailsOn.NotChecked };

    /// <summary>
    /// Case order matters. The guarded Passes and NotRun arms must stay above their unguarded
    /// fallbacks, or the fallbacks would take every case. The three failure reasons without a ratio
    /// are the same three that LeadsWithItsFigure excludes, so change both together.
    /// </summary>
    private static SectionPicker.RungStanding RungOf(MemberStanding standing) => standing.Verdict switch
    {
        // The governing result that carried the member's failure; a failure with nothing to name
        // behind it has no ratio to scale by.
        MemberVerdict.Fails { Why: FailsOn.OverLimit beyond } => new SectionPicker.RungStanding.Fails(
            beyond.Governing.Utilization,
            beyond.Governing.DisplayName),

        MemberVerdict.Fails { Why: FailsOn.NoEquilibrium or FailsOn.NoBendingResistance or FailsOn.NotChecked } =>
            new SectionPicker.RungStanding.FailsWithoutRatio(),

        MemberVerdict.Passes
            when standing.Families.GoverningForce is { } governed =>
            new SectionPicker.RungStanding.Passes(governed.Worst, governed.Governing.DisplayName),

        MemberVerdict.Passes => new SectionPicker.RungStanding.NotMeasured(),

        MemberVerdict.Waiting waiting =>
            new SectionPicker.RungStanding.Awaits("Waiting for input",
                PrecastElementCopy.WaitsFor(waiting.Inputs)),

        MemberVerdict.NotRun notRun
            when PrecastElementCopy.NotRunNeeds(notRun) is { } missing =>
            new SectionPicker.RungStanding.Awaits("Not run", PrecastElementCopy.Needs(missing)),

        MemberVerdict.NotRun => new SectionPicker.RungStanding.NotAppraised(),

        MemberVerdict.Running or MemberVerdict.Cancelled or MemberVerdict.Refused
            or MemberVerdict.Stopped =>
            new SectionPicker.RungStanding.NotMeasured(),

        var verdict => throw new System.Runtime.CompilerServices.SwitchExpressionException(verdict),
    };
}
