using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Adjust placement, the interface's one operation — from any finding that concerns placement, whichever kind of
/// consequence it is and whether or not it is itself a violation, because what is read off the sectional lines is
/// shared by the deflected stirrup outline and the survey's constructions as well as the rules above it, and the three
/// cannot disagree about what a given placement means.
/// </summary>
public static class CoverFixCommand
{
    /// <summary> Whether there is any sectional drawing at which a placement exists at all — a bar, a strand, a link. </summary>
    public static bool CanApply(GeometryState geometry) => CoverFixDomain.Of(geometry) is not null;

    /// <summary>
    /// CombineLatest emits nothing until both sources have emitted. DistinctUntilChanged keeps
    /// state changes that leave availability unchanged from re-emitting.
    /// </summary>
    public static IObservable<bool> CanApply(StateStore stateStore, IObservable<bool> hasViolation) =>
        hasViolation.CombineLatest(
            stateStore.State
                .Select(s => CanApply(s.Geometry))
                .DistinctUntilChanged(),
            (violation, canApply) => violation && canApply);

    /// <summary> What the sweep sees of a state — its own disks, and the demand they each travel in. </summary>
    public static CoverFixPieces PiecesOf(ApplicationState state, ICoverAdequacyService cover) => new()
    {
        Reinforcement = state.Reinforcement,
        BarDemand = cover.BarCoverDemand(state),
        Prestressing = state.Prestressing,
        StrandDemand = cover.StrandCoverDemand(state),
        StrandFaces = HollowCoreStrandCover.Of(state),
        DemandOf = cover.PieceCoverDemands(state),
    };

    /// <summary> The whole operation against the stores. </summary>
    public static CoverFixOutcome Apply(StateStore stateStore, ICoverAdequacyService coverAdequacyService)
    {
        // A null plan means there is no sectional drawing; nothing is dispatched.
        CoverFixPlan? plan = PlanFor(stateStore.CurrentState, coverAdequacyService);

        if (plan is null)
        {
            return CoverFixOutcome.Nothing;
        }

        if (!plan.ChangesAnything)
        {
            // Nothing to move is not a reason to make an edit: no undo entry — the button does
            // nothing, and what is left to do is the whole of Refusals.
            return new CoverFixOutcome(ImmutableArray<BarMove>.Empty, plan.Sweep.Refusals);
        }

        // The demanded link and the bars travel in this one edit.
        StirrupState? link = plan.LinkAtItsRequirement;
        // A single dispatch means one undo reverts the link and the bars together. The count
        // includes the link as one more change, so 3 moves plus a link reset gives 4.
        stateStore.DispatchImmediate(
            EditDescriptors.MoveBarsToRequiredCover(plan.Sweep.Moves.Length + (link is null ? 0 : 1)),
            s => (link is null ? s : s.WithStirrups(link)) with
            {
                Reinforcement = plan.Sweep.NewReinforcement,
                Prestressing = plan.Sweep.NewPrestressing,
            });

        // Moves and refusals come from the same sweep whose results were just dispatched.
        return new CoverFixOutcome(plan.Sweep.Moves, plan.Sweep.Refusals);
    }

    /// <summary>
    /// What the sweep owes at a state, and the record that ties the three readings of it together: the edit
    /// <see cref="Apply"/> makes is <em>the</em> <see cref="CoverFixPlan.Sweep"/>, the diagnostic a surveyor is shown
    /// is generated <em>from</em> it, and null where there is no sectional drawing for a bar to stand on.
    /// </summary>
    public static CoverFixPlan? PlanFor(ApplicationState state, ICoverAdequacyService coverAdequacyService)
    {
        CoverFixDomain? domain = CoverFixDomain.Of(state.Geometry);

        if (domain is null)
        {
            return null;
        }

        // Adequacy is read from the state as entered, so the link shortfall reflects the user's
        // cover, not the reset one.
        CoverAdequacyResult adequacy = CoverAdequacyService.Compute(state, CoverAdequacyService.ResolveNationalAnnex(state));

        // The link is demanded before the bars are swept onto it, so the sweep works against the link as it is to be,
        // not as it stands. A link not in demand is left untouched.
        StirrupState? linkAtItsRequirement = adequacy.LinkShortAtItsEnteredCover is null
            ? null
            : state.Stirrups with { Cover = LinkCoverSetting.Default };
        // These same pieces are kept in the plan, so Cause reads the demands the sweep actually
        // used.
        CoverFixPieces pieces = PiecesOf(linkAtItsRequirement is null ? state : state.WithStirrups(linkAtItsRequirement), coverAdequacyService);

        return new CoverFixPlan(
            linkAtItsRequirement,
            pieces,
            CoverFixService.FixViolations(pieces, domain),
            adequacy.GoverningElementLabel);
    }

    /// <summary>
    /// The same row with its remainder attached — the row unchanged wherever it shows no cover violation or the plan
    /// has no cause to give.
    /// </summary>
    public static DetailingCheckDisplay Offer(DetailingCheckDisplay row, ApplicationState state, ICoverAdequacyService coverAdequacyService)
    {
        // The check short-circuits: rows without a cover violation never build a plan. A plan with
        // no cause also leaves the row unchanged.
        if (!row.ShowsCoverViolation
            || PlanFor(state, coverAdequacyService) is not { Cause: { } cause } plan)
        {
            return row;
        }

        return row with { FixCoverLeaves = new FixCoverRemainder(cause, plan.ChangesAnything) };
    }
}

/// <summary>
/// The sweep at a state, named and pinned together — the edit the button makes, the diagnostic a surveyor is shown,
/// and the outcome that reading is of.
/// </summary>
/// <param name="LinkAtItsRequirement">The stirrups the edit sets cover to, or null when no link was in demand.</param>
public sealed record CoverFixPlan(
    StirrupState? LinkAtItsRequirement,
    CoverFixPieces Pieces,
    CoverFixResult Sweep,
    string GoverningElementLabel)
{
    /// <summary>
    /// A link reset on its own counts as a change, even when no bar moves.
    /// </summary>
    public bool ChangesAnything => LinkAtItsRequirement is not null || Sweep.AnyChanges;

    /// <summary>
    /// The remainder's parenthetical, interpolated as one string — RT_FixCoverLeaves_Cause's own shape, and what a
    /// button's tooltip shows in another column's place. Null where the plan changes something and no refusal has a
    /// sentence to give.
    /// </summary>
    public string? Cause
    {
        get
        {
            // ToDictionary throws on a repeated Id, so every piece must carry a distinct Id.
            Dictionary<Guid, CoverFixPiece> pieces = Pieces.All().ToDictionary(p => p.Id);

            // Refusals for pieces not in the plan are skipped. The first refusal, in refusal
            // order, that yields a non-empty sentence wins.
            string? sentence = Sweep.Refusals
                .Where(r => pieces.ContainsKey(r.PieceId))
                .Select(r => ReinforcementCoverStrings.Refusal(
                    r,
                    ReinforcementCoverStrings.Cover(pieces[r.PieceId].Demand.MinimumMm),
                    pieces[r.PieceId].Diameter_mm))
                .FirstOrDefault(s => s.Length > 0);

            if (sentence is not null)
            {
                return sentence;
            }

            // With no refusal sentence, a plan that changes something has no cause to give; one
            // that changes nothing says so.
            return ChangesAnything
                ? null
                : ReinforcementCoverStrings.FixCoverHasNothingToMove(GoverningElementLabel);
        }
    }
}

/// <param name="Moves">Every bar and strand the sweep brought to the cover its own clauses owe it.</param>
/// <param name="Refusals">Every bar the sweep asked of that was not made, in its own order.</param>
public readonly record struct CoverFixOutcome(ImmutableArray<BarMove> Moves, ImmutableArray<BarCoverRefusal> Refusals)
{
    /// <summary> The kinds of every moved and every refused piece, for the metric log. </summary>
    public IReadOnlyCollection<ElementKind> Kinds
    {
        get
        {
            // Moves come first, then refusals, one entry per piece; repeated kinds are kept.
            var kinds = new List<ElementKind>();
            kinds.AddRange(Moves.Select(m => m.Kind));
            kinds.AddRange(Refusals.Select(r => r.Kind));
            return kinds.AsReadOnly();
        }
    }

    public static readonly CoverFixOutcome Nothing = new(ImmutableArray<BarMove>.Empty, ImmutableArray<BarCoverRefusal>.Empty);
}
