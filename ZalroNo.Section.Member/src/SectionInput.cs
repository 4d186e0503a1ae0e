using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.StageSteps;
using UnitsNet.Units;

namespace ZalroNo.Section.Member;

/// <summary>
/// Everything a stage frame needs beside the stage-independent section properties:
/// the position, the stage and its record/end, the ageing, the
/// member-scoped inherited emergent ends, the check's ACTIONS, its sustained-moment status,
/// and the service surpluses — plus the runner's per-location factories and verdicts.
/// No debt residency: a rule that cannot run drops its node WITH the structured warning
/// `StageFrames.Erect` already raised — the check never throws.
/// </summary>
public sealed record SectionInput<TState>(
    double X_m, Stage Stage, StageRecord Record, StageEnd End, StageAgeing Ageing,
    InheritedState<TState> Inherited, ImmutableArray<DesignAction> Actions, SustainedMoment Sustained,
    ImmutableArray<ServiceSurplus> Surpluses)
{
    /// <summary>The per-location Stage 2 service factory: the stage retained dead's sagging
    /// moment here, in kNm (negative where none is needed). Consumed by the recipe-4 auto-Φ
    /// occurrences (default SLS and the balance SLS) — merged with the span's nonadjacent
    /// pressers by `TranslateDeadSagging`'s governing rule.</summary>
    public double SustainedCompositeMoment_kNm { get; init; }

    /// <summary>The chosen member combination's per-location reverification.
    /// A pure function over the Erect-built actions state; no debt residency — refused
    /// factories yield a node-dropped library warning. Defaulted so every stage-2 suffixed
    /// Erect literal compiles unchanged.</summary>
    public Func<double, SectionResult<TState>>? UncheckedAt { get; init; }

    /// <summary>The stage's every-other-section service factory — scans this location
    /// against EVERY requirement in every not-yet-consumed stage's every member combination
    /// (`This.Members.Stages`), at the stage's own service moment `M` at that location
    /// (`FreshUncheckedAt` below + the scan). Each
    /// service flag names its OWN origin stage (the faithful, mainability-only residual after the
    /// 2026-07-28 flag restructure — `ServiceFlags.None.Add(origin, loadId)`): a slab section
    /// surfaces "can't check at this yield" as a `BottomFluxFlag(HighCapacitySlab, …)` (hard-stop
    /// via `SectionForces.ServiceCanCheck`, which routes every flag originating from a stage ABOVE the section's own off its
    /// blocker set — invisible in the section table from then on ("nothing to check"), but still
    /// visible on the member's per-span
    /// blocker table and ageing-trigger tooltip as origin rows;
    /// the deferral — measurement residency, own stage = culprit, never a
    /// persistent ageing trigger. A static closure over the const model (intent/source/specification/sheets — nothing
    /// mutable).</summary>
    public Func<double, SectionResult<TState>>? FreshUncheckedAt { get; init; }

    /// <summary>The member supports' own design/service moments (stage-kNm), `X=0`.</summary>
    public (double? Design, double? Service) NeighbouringSections { get; init; }

    /// <summary>The ShearNearASupport step's right-support role (supersedes `HoleEdge`).</summary>
    public ShearNearASupport ShearNearASupport { get; init; }

    /// <summary>The ShearNearASupport step's unanchored-end roles (dedupe; supersedes
    /// `UnanchoredEnd`).</summary>
    public UnanchoredEnds UnanchoredEnds { get; init; }
}

// STATUS — live: the flags read the two PRECISE genuine end kinds from the member record's
// own `Ends` (the rail's full sweep) AS A FLAT COLUMN (transitional, retiring at the
// dependency-skip), not the step's presence. Confirmed 2026-06-16 against the physical
// beam: an END mesh (kind `End None/None`) sweeps ONLY its own anchored face — NOT the
// span — and the over-patch zone itself is BARE from span top to underside (kind `None/None`),
// NOT hole-kinded: the old `.Hole(_)` sweep over-covered the span. The `UnanchoredEnd` golden in
// `EPSSlabSpecimen` drifts by exactly the extra patch these fixes remove.
public sealed record UnanchoredEnds(bool Left, bool Right);
