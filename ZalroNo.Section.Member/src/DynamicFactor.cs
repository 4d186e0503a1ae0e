namespace ZalroNo.Section.Member;

/// <summary>
/// The dynamic factor <c>k_dyn</c>, carried UP- or DOWN-flavoured so the per-factor formula can
/// admit its only sign flip locally. A unit blend forces <c>k_dyn = 1.0</c>
/// (CL3.GF3.16.4.4(6), CL3.GF3.16.4.5(10)-(11)).
/// </summary>
public abstract record DynamicFactor
{
   /// <summary>
   /// The factor this variant contributes to a <see cref="MemberCombination"/>'s factors:
   /// <c>k_dyn</c> for <see cref="Up"/>, <c>2.0 - k_dyn</c> for <see cref="Down"/>.
   /// </summary>
   public abstract double Factor { get; }

   /// <summary>
   /// Private, so only the nested Up and Down can derive, and the set of variants stays closed.
   /// </summary>
   private DynamicFactor(double kDyn)
   {
      KDyn = kDyn;
   }

   /// <summary>
   /// The <c>k_dyn</c> value, in <c>[1.0, 1.3]</c>.
   /// </summary>
   public double KDyn { get; }

   /// <summary>
   /// <c>k_dyn</c> contributes itself.
   /// </summary>
   public sealed record Up : DynamicFactor
   {
      public Up(double kDyn) : base(kDyn)
      {
      }

      /// <inheritdoc />
      public override double Factor => KDyn;
   }

   /// <summary>
   /// <c>k_dyn</c> contributes <c>2.0 - k_dyn</c>.
   /// </summary>
   public sealed record Down : DynamicFactor
   {
      /// <summary>
      /// Down mirrors k_dyn about 1.0. A k_dyn of 1.3 gives a factor of 0.7, and 1.0 gives 1.0 for
      /// either variant.
      /// </summary>
      public Down(double kDyn) : base(kDyn)
      {
      }

      /// <inheritdoc />
      public override double Factor => 2.0 - KDyn;
   }
}
