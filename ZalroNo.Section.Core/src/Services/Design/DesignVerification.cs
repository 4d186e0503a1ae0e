using System.Collections.Immutable;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using static ZalroNo.Section.DesignCodes.Checks.StrandDetailing;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Services.Design;


#region DesignVerification
///   <summary>
///     Does a section hold up? One method answers that for every layout:
///     interaction surface, service stresses, full design check.
///   </summary>
public static class DesignVerification
{
  /// <summary>
  ///     The SLS stress cases for <paramref name="state" />: one for every SLS load
  ///     combination that has results.
  /// </summary>
  public static ImmutableList<SlsStressCase> SlsCases(ApplicationState state)
    => [
      .. state.GetAllLoadCombinationsWithResults()
        .Where(lc => lc.LimitState.IsSls())
        .Select(lc => SlsStressCase.For(lc, state.MemberType))
    ];

  /// <summary>
  ///     Build the section and run the full design check on it. Null when no section
  ///     can be built.
  /// </summary>
  public static async Task<DesignCheckRun?> RunAsync(IDesignCheckService checks, ApplicationState design,
    ImmutableList<SlsStressCase> slsCases, CancellationToken ct)
  {
    // No section means no surface, stresses or checks are built, and the whole run is null.
    if (ConcreteSectionFactory.Create(design, ct) is not { } concrete) return null;

    // The surface and the service stresses come from the same concrete section, so the snapshot
    // checks one consistent section.
    var surface = InteractionSurfaceBuilder.Build(concrete, ct);
    var sls = SlsStressCalculator.Calculate(concrete, slsCases, ct);

    return await checks.CalculateAllChecksAsync(
      new DesignCheckSnapshot(design, concrete, surface, sls.Evaluated, null, sls.Outcomes)
      {
        StrandDetailing = new StrandDetailing.Checked(),
      },
      ct);
  }

  /// <summary>
  ///     The section <paramref name="state" /> holds right now, verified and packaged as a
  ///     proposal: null without any bars, or when the section cannot be analysed.
  /// </summary>
  public static async Task<DesignProposal?> BaselineAsync(IDesignCheckService checks, ApplicationState state,
    DesignContext ctx, DesignCriteria criteria, ImmutableList<SlsStressCase> slsCases, CancellationToken ct)
  {
    // Checked before the run, so a layout without bars never pays for building and checking the
    // section.
    if (state.Reinforcement.Bars.Count == 0) return null;
    if (await RunAsync(checks, state, slsCases, ct) is not { } live) return null;

    return DesignProposalBuilder.Build(ctx.Geometry, state.Reinforcement, state.Stirrups,
      live, DesignVerdict.Read(live), ctx.BarCover, ctx.Faces, criteria, 0, 0);
  }


  /// <summary>
  ///     A finished verification packaged as a proposal. Null without any bars.
  /// </summary>
  public static DesignProposal? LiveBaseline(DesignCheckRun live, DesignCriteria criteria)
  {
    // The state is taken from the run's own inputs, so the proposal describes the layout that was
    // verified, not whatever the application holds now.
    var state = live.Inputs.State;
    if (state.Reinforcement.Bars.Count == 0) return null;

    // Cover and faces are derived from that state here, while BaselineAsync takes them from the
    // context; the cover rule uses the national annex of the state's design code.
    return DesignProposalBuilder.Build(state.Geometry, state.Reinforcement, state.Stirrups,
      live, DesignVerdict.Read(live), BarCoverRule.For(state, state.DesignCode.CreateDesignCode().NationalAnnex),
      BarFaces.For(state), criteria, 0, 0);
  }
}
#endregion

#region EdgeFloor
///   <summary>
///     The corner floor on the <see cref="ReinforcementDetailer" />'s steel area ladder:
///     the lowest rung met by the steel of two corner bars of a given diameter.
/// </summary>
public sealed record EdgeFloor
{
  /// <summary>
  ///     The smallest bar diameter a corner floor places.
  /// </summary>
  public const double SmallestCornerBar_mm = 10.0;

  /// <summary>
  ///     A floor places its rung on the two corner bars of an edge.
  /// </summary>
  private const int BarsInAnEdgesTwoCorners = 2;

  /// <summary>
  /// Only Corners and None build a floor. An 8 mm link gene still gives 10 mm corner bars, because
  /// the diameter is raised to SmallestCornerBar_mm first.
  /// </summary>
  private EdgeFloor(int rung, double smallestBar_mm)
  {
    Rung = rung;
    SmallestBar_mm = smallestBar_mm;
  }

  /// <summary>
  /// Detail adds the gene to this rung and caps the sum at HighestRung. GeneAboveTheFloor returns
  /// the built rung minus this one, clamped at zero, so an edge built below the floor reads as
  /// zero.
  /// </summary>
  public int Rung { get; }

  /// <summary>
  /// Passed to the detailer as the smallest bar it may place.
  /// </summary>
  public double SmallestBar_mm { get; }

  /// <summary>
  ///     The floor for a corner link gene: two corner bars of the link's diameter, at least
  ///     <see cref="SmallestCornerBar_mm" />. <see cref="None" /> when the gene has no diameter.
  /// </summary>
  public static EdgeFloor Corners(int linkGene) =>
    LinkGeneScale.Diameter_mm(linkGene) is { } diameter
      ? CornerPair(System.Math.Max(diameter, SmallestCornerBar_mm))
      : None;


  /// <summary>Two corners of <paramref name="diameter_mm" />, on the ladder.</summary>
  private static EdgeFloor CornerPair(double diameter_mm) =>
    new(SteelAreaLadder.RungSatisfiedBy(
          BarsInAnEdgesTwoCorners * ReinforcementBarCatalog.BarAreaMm2(diameter_mm)),
      diameter_mm);

  /// <summary>
  ///     Details the run at the floor's rung raised by <paramref name="geneAboveTheFloor" />,
  ///     capped at the ladder's highest rung.
  /// </summary>
  public EdgeSteel Detail(BarRun run, int geneAboveTheFloor, int bias) =>
    ReinforcementDetailer.Detail(run,
      System.Math.Min(SteelAreaLadder.HighestRung, Rung + geneAboveTheFloor),
      bias, SmallestBar_mm);

  /// <summary>
  ///     How many rungs the built edge reached above the floor; zero when none.
  /// </summary>
  public int GeneAboveTheFloor(EdgeSteel built) =>
    System.Math.Max(0, built.BuiltRung - Rung);


  /// <summary>
  ///     No floor: rung zero, with the catalogue's smallest longitudinal diameter.
  /// </summary>
  public static EdgeFloor None { get; } =
    new(0, ReinforcementBarCatalog.LongitudinalDiametersMm.Min());
}
#endregion
