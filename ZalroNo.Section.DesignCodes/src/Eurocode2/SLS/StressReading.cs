using ZalroNo.Section.DomainObjects.Expressions;

using KilonewtonMetrePerSqmm = UnitsNet.Units.PressureUnit;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary> A stress a reader needs, and all the reader is given of how it was got. </summary>
/// <remarks>
///   <para>
///     There are three shapes:
///       a <see cref="Walked"/> stress is the expression a walk built, together with the section inputs it read;
///       a <see cref="Staged"/> stress is an expression built step by step; and
///       a <see cref="Stated"/> stress is the design calculation's number, which is an answer to be shown and not a formula to be re-derived.
///   </para>
/// </remarks>
public abstract record StressReading
{
      /// <summary>
      /// The constructor is private, so only the three nested records can derive from this type,
      /// and the switch in Demand covers every shape.
      /// </summary>
      private StressReading( ) { }

      /// <summary>
      /// Walked and Staged return their own expression and ignore symbol and label. Only Stated
      /// uses them, to show its magnitude as a named variable in MPa.
      /// </summary>
      internal Expr Demand( [NaturalNotation] string symbol, string label ) => this switch
      {
            Walked e => e.Stress, Staged s => s.Stress, Stated n =>
                Expr.Var( symbol, n.Magnitude, KilonewtonMetrePerSqmm.Megapascal ) with { Label = label }
      };

      /// <summary>An expression built by a walk, with the section heading, the section inputs and the equilibrium steps it read.</summary>
      public sealed record Walked
      (
            StepExpr Stress,
            string SectionHeading,
            IReadOnlyList<Expr> SectionInputs,
            IReadOnlyList<Expr> Equilibrium ) : StressReading( );
            
      /// <summary>An expression built step by step.</summary>
      public sealed record Staged( StepExpr Stress ) : StressReading( );            

      /// <summary>A stress with no worksheet behind it.</summary>
      /// <remarks>
      ///   <para>
      ///     The magnitude of the stress the design calculation read back from the results.
      ///   </para>
      /// </remarks>
      public sealed record Stated : StressReading
      {
            /// <summary>
            /// The sign is dropped, so a solved −850 MPa is stored and shown as 850 MPa.
            /// </summary>
            public Stated( UnitsNet.Pressure solved ) => Magnitude = UnitsNet.Pressure.FromMegapascals( Math.Abs( solved.Megapascals ) );

            public UnitsNet.Pressure Magnitude { get; }
      }
}
