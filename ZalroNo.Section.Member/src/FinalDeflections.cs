/*
 * Outcome of the final deflection check: judged places, or the positions in metres of unsolved
 * sections.
 */
namespace ZalroNo.Section.Member;

using System.Collections.Immutable;

public abstract record FinalDeflections {
   private FinalDeflections() {
   }

   public sealed record Computed
      (ImmutableArray<JudgedDeflection> Places) : FinalDeflections;

   public sealed record NotComputed
      (ImmutableArray<double> UnsolvedSections_m) : FinalDeflections;
}
