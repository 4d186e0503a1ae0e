/*
 * Judges final deflections of a member on two supports from its per-section stage results. If any
 * section lacks a solved FinalShort or FinalLong stage, it returns NotComputed with those
 * sections' positions. Otherwise it takes the FinalLong end deformation and the FinalShort
 * before-new-loads deformation of each section. Each series goes with sections_m to Camber.At at
 * midspan and at each overhanging tip.
 */
namespace ZalroNo.Section.Member;

using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member.Statics;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

internal static class FinalDeflection {
   /// <summary>
   /// A support within 1e-9 m of a member end counts as no overhang, so the tip check there is
   /// skipped.
   /// </summary>
   private const double NoOverhang_m = 1e-9;

   public static FinalDeflections Of<TState>(
      TwoSupports supports,
      double length_m,
      ImmutableArray<double> sections_m,
      ImmutableArray<SectionResult<TState>> sections) {
      // Collects the X_m of every section where either final stage is not Solved.
      var unsolved = ImmutableCollectionsMarshal.AsImmutableArray(sections
         .Where(section =>
            section.Stages[Stage.FinalShort] is not StageOutcome<TState>.Solved ||
            section.Stages[Stage.FinalLong] is not StageOutcome<TState>.Solved)
         .Select(section => section.X_m)
         .ToArray());

      // Returning here guarantees that SolvedAt below never throws for these sections.
      if (unsolved.IsEmpty is false)
         return new FinalDeflections.NotComputed(unsolved);

      var final = ImmutableCollectionsMarshal.AsImmutableArray(sections
         .Select(section => SolvedAt(section, Stage.FinalLong).Deformation.AtEnd)
         .ToArray());

      var finishesOn = ImmutableCollectionsMarshal.AsImmutableArray(sections
         .Select(section => SolvedAt(section, Stage.FinalShort).Deformation.BeforeNewLoads)
         .ToArray());

      // Capacity 3 covers midspan plus at most two tips.
      var places = ImmutableArray.CreateBuilder<JudgedDeflection>(3);
      // Midspan lies halfway between the supports; supports at 1 m and 7 m give 4 m.
      places.Add(At(
         new DeflectionPlace.Midspan(),
         target_m: (supports.Left_m + supports.Right_m) / 2.0,
         span_m: supports.Span_m));
      // The left tip is judged at x = 0 over the overhang length Left_m.
      if (supports.Left_m > NoOverhang_m)
         places.Add(At(
            new DeflectionPlace.LeftTip(),
            target_m: 0,
            span_m: supports.Left_m));
      // Length 10 m with Right_m 8 m gives a right tip at 10 m over a 2 m span.
      if (length_m - supports.Right_m > NoOverhang_m)
         places.Add(At(
            new DeflectionPlace.RightTip(),
            target_m: length_m,
            span_m: length_m - supports.Right_m));

      return new FinalDeflections.Computed(places.ToImmutable());

      JudgedDeflection At(DeflectionPlace place, double target_m, double span_m)
         => new(place,
            span_m,
            Final: Camber.At(sections_m, final, supports, target_m,
               CamberSymbols.Final, CamberCopy.Final(place.At)),
            FinishesOn: Camber.At(sections_m, finishesOn, supports, target_m,
               CamberSymbols.FinishesOn, CamberCopy.FinishesOn(place.At)));
   }

   /// <summary>
   /// Unwraps a Solved stage and throws for any other outcome.
   /// </summary>
   private static StageOutcome<TState>.Solved SolvedAt<TState>(
      SectionResult<TState> section, Stage stage)
      => section.Stages[stage] switch {
         StageOutcome<TState>.Solved solved => solved,
         StageOutcome<TState>.Failed or StageOutcome<TState>.Skipped
            or StageOutcome<TState>.NotChecked =>
            throw new InvalidOperationException(
               $"{Stages.Name(stage)} has an unsolved section at {section.X_m} m.")
      };
}
