/*
 * Builds the starting reinforcement for new work. SeedFreshProject provisions a default state,
 * asks SeedFor for a layout and applies that layout back onto the same state. SeedFor works by
 * member type. Slabs get a top and a bottom smeared layer placed from the nominal cover. Other
 * members get a shape-specific bar pattern, or an empty seed when the geometry cannot hold that
 * pattern. After that, a pattern request already on the state replaces the seeded bars whenever
 * the current geometry still holds it.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.State;

/// <summary>Seeds a conservative <see cref="RememberedLayout"/> for fresh work.</summary>
public static class RememberedLayoutSeeder
{
    /// <summary>
    /// Bar size for both seeded slab layers, and half of it sets each layer's centre offset from
    /// the cover.
    /// </summary>
    private const double SeedDiameter_mm = 16;
    private const double SeedSpacing_mm = 200;

    /// <summary>
    /// Fresh projects start with an empty design code unless one is supplied.
    /// </summary>
    public static ApplicationState SeedFreshProject()
        => SeedFreshProject(DesignCodeState.Empty);

    public static ApplicationState SeedFreshProject(DesignCodeState designCode)
    {
        // Annex B creep and shrinkage is set before seeding, so the seed is derived from the same
        // provisioned state it is then applied to.
        var provisioned = ApplicationState.CreateDefault(designCode)
                           with
                           {
                               CreepShrinkage = CreepShrinkageState.AnnexB
                           };
        return SeedFor(provisioned)
            .ApplyTo(provisioned);
    }

    public static RememberedLayout SeedFor(ApplicationState state)
    {
        // The slab branch clears bars and the stirrup cage and smears strands, so no pattern
        // carry-over runs for slabs. Every other member gets the shape seed, which Travelling may
        // then override.
        return MemberTypeForShape.Of(state.Geometry.Shape) switch
               {
                   MemberType.Slab => new RememberedLayout
                                      {
                                          Reinforcement = state.Reinforcement.ClearBars(),
                                          SlabReinforcement = SeedSlabReinforcement(state),
                                          Stirrups = state.Stirrups.ClearCage(),
                                          Layout = new SmearedSlabStrands(),
                                          StrandPattern = null
                                      },
                   _ => Travelling(state, SeedForShape(state))
               };
    }

    // A pattern layout the current geometry still holds is carried over onto the seed; otherwise the seed stays as it is.
    private static RememberedLayout Travelling(ApplicationState state, RememberedLayout seed)
        => state.Reinforcement.Layout is not ReinforcementLayout.Pattern pattern
           || !PatternLayoutProjection.Holds(state.Geometry, pattern.Request)
               ? seed
               : seed with
                 {
                     Reinforcement = PatternLayoutProjection.Relaid(
                                       seed.Reinforcement
                                       with
                                       {
                                           // A fresh pattern with the old request, set over whatever
                                           // the shape seed laid and relaid against the current geometry.
                                           Layout = new ReinforcementLayout.Pattern
                                                    {
                                                        Request = pattern.Request
                                                    }
                                       },
                                       state.Geometry)
                 };

    /// <summary>
    /// Only the first and third Match cases lay bars, through the rectangular and T-section
    /// seeders. Every other case gets the empty seed.
    /// </summary>
    private static RememberedLayout SeedForShape(ApplicationState state)
        => state.Geometry.Match(_ => SeedRectangularReinforcement(state),
                                _ => EmptySeed(state),
                                _ => SeedTSectionReinforcement(state),
                                _ => EmptySeed(state),
                                _ => EmptySeed(state),
                                _ => EmptySeed(state),
                                _ => EmptySeed(state),
                                _ => EmptySeed(state));

    /// <summary>
    /// Keeps the state's reinforcement and stirrup settings but with bars and cage cleared, no slab
    /// layers and discrete strands.
    /// </summary>
    private static RememberedLayout EmptySeed(ApplicationState state)
        => new()
           {
               Reinforcement = state.Reinforcement.ClearBars(),
               SlabReinforcement = SlabReinforcementState.Empty,
               Stirrups = state.Stirrups.ClearCage(),
               Layout = new DiscreteStrands(),
               StrandPattern = null
           };

    private static RememberedLayout SeedRectangularReinforcement(ApplicationState state)
    {
        // The enabled cage feeds both the cover lookup and the bend through WithStirrups, so both
        // are computed with stirrups present. The same cage is then stored on the seed.
        var cage = state.Stirrups.Enable();
        // One default diameter serves the bottom bars, the top bars and the cover lookup.
        var diameter_mm = state.Reinforcement.DefaultDiameter;

        return SeededBarsOrEmpty(state, cage, new ReinforcementLayoutRequest
                                              {
                                                  Pattern = "4Corner",
                                                  Cover = SeededBarCover_mm(state, cage, diameter_mm),
                                                  Diameter = diameter_mm,
                                                  TopDiameter = diameter_mm,
                                                  Bend = BarSeat.BendOf(state.WithStirrups(cage))
                                              });
    }

    /// <summary>
    /// Same as the rectangular seed except for the pattern, which asks for two bottom and two top
    /// bars.
    /// </summary>
    private static RememberedLayout SeedTSectionReinforcement(ApplicationState state)
    {
        var cage = state.Stirrups.Enable();
        var diameter_mm = state.Reinforcement.DefaultDiameter;

        return SeededBarsOrEmpty(state, cage, new ReinforcementLayoutRequest
                                              {
                                                  Pattern = "SimpleBeam",
                                                  Cover = SeededBarCover_mm(state, cage, diameter_mm),
                                                  Diameter = diameter_mm,
                                                  TopDiameter = diameter_mm,
                                                  BottomBars = 2,
                                                  TopBars = 2,
                                                  Bend = BarSeat.BendOf(state.WithStirrups(cage))
                                              });
    }

    /// <summary>
    /// Cover is looked up under the design code's national annex for the given bar diameter, on the
    /// state with the cage applied.
    /// </summary>
    private static double SeededBarCover_mm(ApplicationState state, StirrupState cage, double phi_mm)
    {
        var code = state.DesignCode.CreateDesignCode();
        var provisioned = state.WithStirrups(cage);

        return CoverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(provisioned,
                                                                         code.NationalAnnex,
                                                                         phi_mm);
    }

    private static RememberedLayout SeededBarsOrEmpty(ApplicationState state,
                                                      StirrupState cage,
                                                      ReinforcementLayoutRequest request)
    {
        // If the geometry cannot hold the requested pattern, the whole seed falls back to empty,
        // which also drops the enabled cage.
        if (!PatternLayoutProjection.Holds(state.Geometry, request))
            return EmptySeed(state);

        return new RememberedLayout
               {
                   Reinforcement = PatternLayoutProjection.Relaid(
                       state.Reinforcement
                            with
                            {
                                // The request goes on as a pattern layout and is relaid against
                                // the current geometry to produce the actual bars.
                                Layout = new ReinforcementLayout.Pattern { Request = request }
                            },
                       state.Geometry),
                   SlabReinforcement = SlabReinforcementState.Empty,
                   Stirrups = cage,
                   Layout = new DiscreteStrands(),
                   StrandPattern = null
               };
    }

    /// <summary>
    /// The top layer sits at cover plus half a bar and the bottom layer at depth minus that, so
    /// both are measured from the top face. For example, 500 mm depth and 30 mm cover give 30 + 8 =
    /// 38 mm and 500 − 30 − 8 = 462 mm.
    /// </summary>
    private static SlabReinforcementState SeedSlabReinforcement(ApplicationState state)
    {
        var depth_mm = state.Geometry.OverallHeight;
        var code = state.DesignCode.CreateDesignCode();
        var nationalAnnex = code.NationalAnnex;
        var exposureParameters = state.ExposureClassParameters;
        // Nominal cover here comes from the exposure class parameters, not from a stirrup-based
        // longitudinal cover.
        var cover_mm = CoverAdequacyService.GetSpecifiedNominalCover_mm(
            exposureParameters,
            nationalAnnex,
            SeedDiameter_mm);
        var topLayer = SlabReinforcementLayer.Create(SeedDiameter_mm, SeedSpacing_mm, cover_mm + SeedDiameter_mm / 2);
        var bottomLayer = SlabReinforcementLayer.Create(SeedDiameter_mm, SeedSpacing_mm, depth_mm - cover_mm - SeedDiameter_mm / 2);

        // The slab layers take the reinforcement's default steel grade.
        return new SlabReinforcementState
               {
                   Layers = ImmutableList.Create(topLayer, bottomLayer),
                   DefaultSteelGrade = state.Reinforcement.DefaultSteelGrade
               };
    }
}
