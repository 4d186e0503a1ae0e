using System;
using System.Collections.Immutable;
using UnitsNet;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// When a family's loading clock starts. A narrow type, initialized by domain object,
/// not represented as closure for the coverage (We need to be able to inspect the types users provide
/// and distinctly and narrowly represent on our side)
/// </summary>
public abstract record LoadingAge {

   /// <summary>
   /// The private constructor means only the nested Clock and Matured records can derive, so
   /// AgeAt's switch covers every case.
   /// </summary>
   private LoadingAge() {
      }

   /// <summary>
   /// Only transfer is checked for null; the second case builds a Matured age from the stated
   /// value, grade and s.
   /// </summary>
   public static LoadingAge Of(TransferBasis transfer, ConcreteGrade grade, double s)
   {
      ArgumentNullException.ThrowIfNull(transfer);
      return transfer.Match<LoadingAge>(_ => new Clock(), stated =>
         new Matured(Section.DesignCodes.Eurocode2.Materials.ConcreteAtAge.MaturedAge(stated, grade, s, null))); 
   }

   /// <summary>
   /// Associate the clock to a point in time
   /// </summary>
   public double AgeAt(double clock_days, double clockAtTransfer_days) => this switch {
      Clock => clock_days,
      
      Matured m => m.AgeAtTransfer.Evaluate() + (clock_days - clockAtTransfer_days),
   };

   /// <summary>A loading age tied to the calendar clock: its 0 is the clock's 0.</summary>
   public sealed record Clock : LoadingAge;

   /// <summary>A loading age tied to the matured stock: its 0 is the stated strength's age.</summary>
   /// <param name="AgeAtTransfer">Where the clock's 0 falls on the matured timeline, evaluated
   /// from the stated strength.</param>
   public sealed record Matured(StepExpr AgeAtTransfer) : LoadingAge;

}

/// <summary>
/// An interval of ageing conditions for creep and shrinkage.
/// </summary>
public sealed record AgeingInterval
{
   /// <param name="end_days">End age of the interval (d).</param>
   /// <param name="relativeHumidityFraction">Relative humidity as a fraction in (0,1].</param>
   /// <param name="notionalSize_mm">Notional size h_0 (mm) — the first interval is the member's own.</param>
   /// <exception cref="ArgumentException">The interval violates a basic constraint.</exception>
   public AgeingInterval(double end_days, double relativeHumidityFraction, double notionalSize_mm)
   {
      // NaN fails the >= test and infinity fails IsFinite, so both are rejected along with
      // negative ages.
      if (!(end_days is >= 0.0 and var e && double.IsFinite(e)))
         throw new ArgumentException($"An ageing interval needs a non-negative end age; got {end_days} d.");
      // The condition is negated so that NaN, which fails both comparisons, is also rejected.
      if (!(relativeHumidityFraction > 0.0 && relativeHumidityFraction <= 1.0))
         throw new ArgumentException($"A relative humidity lies above 0 % and at most 100 %; got {relativeHumidityFraction * 100.0} %.");
      // ArgumentOutOfRangeException derives from ArgumentException, so catching ArgumentException
      // covers all three checks.
      if (!(notionalSize_mm is > 0.0 and var n && double.IsFinite(n)))
         throw new ArgumentOutOfRangeException(nameof(notionalSize_mm), "An ageing interval needs a finite positive notional size.");

      End_days = end_days;
      NotionalSize_mm = notionalSize_mm;
      RelativeHumidityFraction = relativeHumidityFraction;
   }

   public double End_days { get; }

   public double RelativeHumidityFraction { get; }
   public double NotionalSize_mm { get; }
}

public sealed record AgeingHistory
{
   /// <summary>
   /// Creates an ageing history.
   /// </summary>
   /// <param name="transferAge_days">Common start (d) of the family's branches — a load fact.</param>
   /// <param name="intervals">The intervals, in increasing age: the first is the transfer interval,
   /// the last runs to the ageing horizon.</param>
   /// <param name="loadingAge">What the loading age counts from.</param>
   /// <exception cref="ArgumentException">A basic constraint is violated.</exception>
   public AgeingHistory (double transferAge_days, ImmutableArray<AgeingInterval> intervals, LoadingAge loadingAge)
   {
      ArgumentNullException.ThrowIfNull(loadingAge);
      // NaN and infinity are rejected, as well as negative ages.
      if (!(transferAge_days is >= 0.0 and var t && double.IsFinite(t)))
          throw new ArgumentException($"An ageing history needs a non-negative starting age; got {transferAge_days} d.");
      // This also rejects a default (uninitialized) ImmutableArray, whose length cannot be read.
      if (intervals.IsDefaultOrEmpty)
          throw new ArgumentException("An ageing history needs at least one interval.");
      // Ends must not decrease, starting from the transfer age. Equal ends are allowed, which
      // gives a zero-length interval.
      double previous = transferAge_days;
      foreach (AgeingInterval next in intervals)
      {
         if (next.End_days < previous)
            throw new ArgumentException($"An ageing interval cannot end at {next.End_days} d, before the {previous} d it starts at.");
         previous = next.End_days;
      }

      TransferAge_days = transferAge_days;
      Intervals = intervals;
      LoadingAge = loadingAge;

   }
      
   
   
   /// <summary>
   /// For a Matured age, LoadingAge.AgeAt adds the elapsed clock time to the evaluated
   /// AgeAtTransfer. Example: 28 + (100 - 10) = 118 d.
   /// </summary>
   public LoadingAge LoadingAge { get; }

   public double TransferAge_days {get; }
   public ImmutableArray<AgeingInterval> Intervals { get; }

   /// <summary>
   /// Age (d) at which the interval at <paramref name="index"/> starts.
   /// </summary>
   public double AgeAt(int index) => index == 0
      ? this.TransferAge_days
      : this.Intervals[index - 1].End_days;
   
   /// <summary>
   /// Notional size h_0 of an interval as a variable, subscripted "covered" where it differs
   /// from the transfer interval's.
   /// </summary>
   internal Var NotionalSizeAt(int interval)
   {
      // The comparison uses exact double equality with the first interval. Interval 0 therefore
      // always gets the plain h_0 symbol.
      double transfer = this.Intervals[0].NotionalSize_mm;
      double box = this.Intervals[interval].NotionalSize_mm;
      return Expr.Var(box == transfer
         ? SymbolDef.Natural("h_0")
         : SymbolDef.Natural("h_0").WithSubscriptSuffix("covered"),
         box, "mm") with { Label = "notional size" };
   }

}
