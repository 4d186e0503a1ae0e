namespace ZalroNo.Section.Core.Services.FixLevers;

using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Materials.Services;

public abstract record LeverKind
{
   /// <summary>
   /// The private constructor means only the kinds nested here can derive, so the set of levers is
   /// closed.
   /// </summary>
   private LeverKind()
   {
   }

   /// <summary>
   /// Kinds that yield rungs for each outer layer override this to false. All other kinds form a
   /// single ladder.
   /// </summary>
   internal virtual Boolean IsOneLadder => true;

   internal abstract IEnumerable<LeverStep> Steps(ApplicationState state);

   /// <summary>
   /// How many longitudinal bars the outer layers hold — every rung adds one to
   /// three bars to one outer layer.
   /// </summary>
   public sealed record BarCount : LeverKind
   {
      public static BarCount Instance { get; } = new();

      private const int MostBarsAdded = 3;

      internal override Boolean IsOneLadder => false;

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         var outers = BarLayer.OuterLayersOf(state);
         // Bar count is the outer loop, so every layer's one-bar rung comes before any layer's
         // two-bar rung. Rungs are ordered by size first, then by layer.
         for (var barsAdded = 1; barsAdded <= MostBarsAdded; barsAdded++)
            foreach (var outer in outers)
               yield return outer.WithBarsAdded(state, barsAdded);
      }
   }

   /// <summary>
   /// How thick the longitudinal steel is — every rung moves an outer layer to a
   /// larger diameter the offered scale holds.
   /// </summary>
   public sealed record BarDiameter : LeverKind
   {
      public static BarDiameter Instance { get; } = new();

      private const int MostDiameterSteps = 3;

      internal override Boolean IsOneLadder => false;

      /// <summary>Up to three rungs up the offered diameter scale for each
      /// outer layer.</summary>
      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         var outers = BarLayer.OuterLayersOf(state);
         for (var up = 1; up <= MostDiameterSteps; up++)
            foreach (var layer in outers)
            {
               // The list is rebuilt for each layer because each layer starts from its own
               // diameter.
               var larger = BarDiameterChoices.LongitudinalOffers_mm
                  .Where(d => d > layer.Diameter_mm)
                  .ToList();
               // A layer near the top of the scale has fewer larger offers and simply gets fewer
               // rungs.
               if (larger.Count < up)
                  continue;

               // This is the up-th offer above the current diameter, in the scale's order.
               yield return layer.AtDiameter(state, larger[up - 1]);
            }
      }
   }

   /// <summary>Tighten the stirrup spacing or thicken the link bar, cheapest
   /// steel first.</summary>
   public sealed record Links : LeverKind
   {
      public static Links Instance { get; } = new();

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         var links = state.Stirrups;
         // A member without a cage gets no rungs here; LinksAdded covers that case.
         if (!links.IsEnabled)
            return [];

         var up = LinkGeneScale.Spacings_mm
            .Where(s => s < links.Spacing)
            .Select(s => new LeverStep(new LeverChange.LinkSpacing(links.Spacing, s), state.WithStirrups(links with { Spacing = s })));

         var bigger = LinkGeneScale.Links_mm
            .Where(d => d > links.Diameter)
            .Select(d => new LeverStep(new LeverChange.LinkDiameter(links.Diameter, d),
                                       state.WithStirrups(links.WithDiameterTrackingTheMinimumMandrel(d))));

         // OrderBy is stable, so when two rungs cost the same steel, spacing rungs stay ahead of
         // diameter rungs.
         return up.Concat(bigger).OrderBy(step => LeverTakeoff.Of(step.Changed).SteelMassPerMetre.Value);
      }
   }

   /// <summary>Add a stirrup cage to a member that has none, trying every link
   /// bar and spacing on the scale, cheapest steel first.</summary>
   public sealed record LinksAdded : LeverKind
   {
      public static LinksAdded Instance { get; } = new();

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         // This lever only applies to a member with no cage, which is the case Links skips.
         if (state.Stirrups.IsEnabled)
            return [];

         // Every link and spacing pair below starts from this same enabled cage.
         var cage = state.Stirrups.Enable();

         return from link in LinkGeneScale.Links_mm
                from spacing in LinkGeneScale.Spacings_mm
                let withLinks = state.WithStirrups(cage.WithDiameterTrackingTheMinimumMandrel(link) with { Spacing = spacing })
                where withLinks.Stirrups.IsEnabled
                let step = new LeverStep(new LeverChange.LinksAdded(withLinks.Stirrups.Diameter,
                                                                    withLinks.Stirrups.Spacing,
                                                                    withLinks.Stirrups.Match(c => c.LegCount, _ => 0)),
                                         withLinks)
                orderby LeverTakeoff.Of(step.Changed).SteelMassPerMetre.Value
                select step;
      }
   }

   /// <summary>Draw the section deeper in steps of 50 — the pattern goes to where
   /// this section needs it.</summary>
   public sealed record SectionHeight : LeverKind
   {
      public static SectionHeight Instance { get; } = new();

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         // Six rungs of 50 each, so a section 500 deep is offered 550 through 800.
         for (var step = 1; step <= 6; step++)
         {
            var grew = step * 50;
            var deeper = state.Geometry switch
            {
               RectangularGeometryState rectangle  => rectangle with { Height = rectangle.Height + grew },
               SlabStripGeometryState slab       => (GeometryState)(slab with { Height = slab.Height + grew }),
               _                                     => null   // Only rectangles and slab strips are deepened.
            };

            if (deeper is null)
               yield break;

            // The pattern projection gets both the old and the new state, so bars are placed
            // relative to the geometry they came from.
            yield return new LeverStep(new LeverChange.Height(state.Geometry.OverallHeight, deeper.OverallHeight),
                                 PatternLayoutProjection.FollowingGeometry(state, state.WithGeometry(deeper)));
         }
      }
   }

   /// <summary>Draw a rectangular section wider in steps of 50 — the pattern goes
   /// to where this section needs it. Other sections get no rungs.</summary>
   public sealed record SectionWidth : LeverKind
   {
      public static SectionWidth Instance { get; } = new();

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         if (state.Geometry is not RectangularGeometryState rectangle)
            yield break;

         // Six rungs of 50 each, so a width of 300 is offered 350 through 600.
         for (var step = 1; step <= 6; step++)
         {
            var wider = rectangle with { Width = rectangle.Width + step * 50 };
            yield return new LeverStep(new LeverChange.Width(rectangle.Width, wider.Width),
                             PatternLayoutProjection.FollowingGeometry(state, state.WithGeometry(wider)));
         }
      }
   }

   /// <summary>Step the concrete class up to two classes past this member's, in
   /// the order the Eurocode library holds them. A member whose class the
   /// library does not hold gets no rungs.</summary>
   public sealed record ConcreteClass : LeverKind
   {
      public static ConcreteClass Instance { get; } = new();

      private const int MostClassesUp = 2;

      internal override IEnumerable<LeverStep> Steps(ApplicationState state)
      {
         // Grades keep the library's order, which defines what counts as "up".
         var grades = ImmutableCollectionsMarshal.AsImmutableArray(BuiltInMaterialLibraries.Eurocode.Grades.Select(g => g.Grade).ToArray());
         var currentIndex = grades.IndexOf(state.Concrete.Grade);
         if (currentIndex < 0)
            return [];

         // With the current grade at index 3, this offers indices 4 and 5. Near the end of the
         // library, fewer rungs are offered.
         return grades.Skip(currentIndex + 1)
               .Take(MostClassesUp)
               .Select(grade => new LeverStep(new LeverChange.ConcreteClass(state.Concrete.Grade.Name, grade.Name),
                                              state with { Concrete = state.Concrete with { Grade = grade } }));
      }
   }
}
