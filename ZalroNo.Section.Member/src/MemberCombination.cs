using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Collections.Immutable;


namespace ZalroNo.Section.Member;

/// <summary>
/// A governing combination carried by a member - a <c>(leading action, limit state)</c> pair
/// with its companions and factors. <see cref="Alone"/> / <see cref="Shaken"/> make
/// up a law's <see cref="CombinationFamily"/>. Per CL3.GF3.16.
/// </summary>
/// <param name="Equation">The governing equation.</param>
/// <param name="LeadingLoadId">The leading blend's load id, when it is a designer-entered blend.</param>
/// <param name="LeadingAction">The single leading action.</param>
/// <param name="Factors">Every applied factor.</param>
public sealed record MemberCombination(CombinationEquationKey Equation,
                                       Guid?                 LeadingLoadId,
                                       LoadAction            LeadingAction,
                                       ImmutableArray<AppliedFactor> Factors)
{
   /// <summary>
   /// The limit state the equation produces the value for - one per <see cref="CombinationEquationKey"/>.
   /// </summary>
   public LimitState LimitState => Equation.LimitState();

   /// <summary>
   /// The <c>(equation, Shaken, Alone)</c> projection - the bookkeeping key and the natural GroupBy key.
   /// </summary>
   public CombinationFamily Family => new(Equation, Shaken, Alone);

   /// <summary>
   /// Non-null only on the ONE finest-granularity <c>(leading action = the designer's Alone
   /// blend, limit state)</c> member, per CL3.GF3.16.5.2 and CL3.GF3.16.4.5(1).
   /// </summary>
   public LedgeAlone Alone { get; init; } = null!;

   /// <summary>
   /// Non-null only on the shaken-up member of a <c>Combo_2_Basic</c>
   /// <c>(equation, Shaken, Alone)</c> family, per CL3.GF3.16.4.8.
   /// </summary>
   public DynamicFactor Shaken { get; init; } = null!;

   /// <summary>
   /// Non-null only when this member carries the self-weight factor above unity, stamped with
   /// the resolved <c>γ_G_self</c> at combination time per CL3.GF3.16.5.1(2).
   /// </summary>
   public double? SelfWeightFactorAtRelease { get; init; }

   /// <summary>
   /// The <c>Combo_1_Exclusive</c> accompanying actions, per CL3.GF3.16.4.3.
   /// </summary>
   public ImmutableArray<LoadAction> Accompanying { get; init; } = ImmutableArray<LoadAction>.Empty;

   /// <summary>
   /// The unit-blend counterparty's actions - DIAGNOSTIC ONLY, used for the §3.4.2 - §3.4.3 audit.
   /// </summary>
   public ImmutableArray<LoadAction> LeftOut { get; init; } = ImmutableArray<LoadAction>.Empty;
}
