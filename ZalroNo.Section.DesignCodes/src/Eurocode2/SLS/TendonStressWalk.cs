using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

using static ZalroNo.Section.Analysis.ElasticSteel;
using static ZalroNo.Section.Analysis.TendonOnTheSection;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
///   The stress in a tendon at a crack, from the concrete compression about which the section is in balance, every term of it an expression the report cites by name.
/// </summary>
///  <remarks>
///   <para>
///     Every expression is built for the cracked section itself: its neutral axis depth, its 
///     <see cref="ElasticSectionState.Cracked.ConcreteSecondMomentAboutTheNeutralAxis"/>, its 
///     <see cref="ElasticSectionState.Cracked.ConcreteFirstMomentAboutTheNeutralAxis"/> and the second moment of the strands.
///   </para>
///   <para>
///     The strands' second moment is <see cref="SteelAboutTheLine.SecondMoment"/> about the neutral axis, so their share about their own centroid is what is left once the area times the squared distance is taken away.
///   </para>
/// </remarks>
public static class TendonStressWalk
{
      private const string WalkName = "tendon stress walk";

      private const double OneRow_mm = 0.05; // the strands read this much apart in depth or fewer when they are one row in fact and the measurement only shows where the solver rounded them

      /// <summary>
      ///   The strand's stress in a crack, or <paramref name="solved"/> as it stood when the section is not the one owed it.
      /// </summary>
      /// <remarks>
      ///   <para>The case is: a cracked section bent about one axis only with no axial force, no steel in compression, a single steel line of bonded strands, every tendon bonded, and all tendons in one row.</para>
      /// </remarks>
      public static StressReading InTheCrack( StressAnalysisResult result, StressReading.Stated solved, DesignActions actions )
      {
            ElasticSectionState section = result.ElasticSection;

            // If any condition fails, the solved reading is returned unchanged. A zero Mx is
            // refused because no lever-arm stress can be cited for it.
            if ( section is ElasticSectionState.Cracked cracked
                  && actions.N is { Newtons: 0 } && actions.My is { NewtonMeters: 0 } && actions.Mx.NewtonMeters is not 0
                  && cracked.SteelInCompression.Count is 0 && cracked.Steel is [ SteelAboutTheLine { Steel: BondedStrands strands } steelline ] && cracked.Tendons.Count is not 0
                  && cracked.Tendons.All( tendon => tendon is Bonded ) )
            {
                  // These are the depths of each tendon centroid in the cracked frame. A single
                  // tendon gives a spread of zero, which always passes the row check.
                  List<double> depths = [ .. from tendon in cracked.Tendons
                                                   select cracked.Frame.DepthOf( tendon.Action.Tendon.Centroid ).Millimeters ];
                  // A spread above the tolerance means more than one row, and one lever arm cannot
                  // serve them all.
                  if ( depths.Max( ) - depths.Min( ) > OneRow_mm ) return solved;

                  // The area-weighted depth over every strand.
                  var d_p = cracked.Tendons.Sum( tendon => tendon.Action.Tendon.Area.SquareMillimeters * cracked.Frame.DepthOf( tendon.Action.Tendon.Centroid ).Millimeters ) / strands.Area.SquareMillimeters;

                  // The moment's sign is dropped, so the walked stress is a magnitude like the
                  // Stated one it is set against.
                  var M = StressActions.Characteristic.BendingMoment( Math.Abs( actions.Mx.KilonewtonMeters ), "kN·m" );
                  var d_pVar = Var( "d_p", UnitsNet.Length.FromMillimeters( d_p ), UnitsNet.Units.LengthUnit.Millimeter ) with { Label = "depth of the tendons", Explanation = "The depth of the strands' centroid." };
                  var x = Var( "x", cracked.NeutralAxisDepth, UnitsNet.Units.LengthUnit.Millimeter ) with { Label = "neutral axis depth", Explanation = "Found numerically: the depth at which the stresses balance the applied actions with no concrete in tension." };
                  var I_c = Var( "I_c", cracked.ConcreteSecondMomentAboutTheNeutralAxis, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth ) with { Label = "second moment of the concrete", Explanation = "The whole concrete on the compression side of the neutral axis, about that axis." };
                  var S_c = Var( "S_c", cracked.ConcreteFirstMomentAboutTheNeutralAxis, UnitsNet.Units.VolumeUnit.CubicMillimeter ) with { Label = "first moment of the concrete", Explanation = "The whole concrete on the compression side of the neutral axis, about that axis." };
                  var A_p = Var( "A_p", strands.Area, UnitsNet.Units.AreaUnit.SquareMillimeter ) with { Label = "tendon area" };

                  // This is the distance from the neutral axis down to the strands' centroid, and
                  // it is used squared in the parallel-axis step.
                  var depth = d_p - cracked.NeutralAxisDepth.Millimeters;
                  // Parallel-axis theorem: the strands' second moment about their own centroid is
                  // the one about the neutral axis less A·e². For example, 5.0e6 − 1000 mm² · 70²
                  // mm² = 1.0e5 mm⁴.
                  var I_pVar = Var( "I_p", UnitsNet.AreaMomentOfInertia.FromMillimetersToTheFourth( steelline.SecondMoment.MillimetersToTheFourth - strands.Area.SquareMillimeters * depth * depth ),
                        UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth ) with { Label = "second moment of the strands", Explanation = "Every bonded strand's second moment about its own centroid." };
                  const string ModularRatio = "α_p";
                  var modularRatio = Step( ModularRatio, Var( "E_p", strands.Modulus, UnitsNet.Units.PressureUnit.Gigapascal ) with { Label = "tendon elastic modulus" } / Var( "E_cm", cracked.ConcreteModulus, UnitsNet.Units.PressureUnit.Gigapascal ) with { Label = "concrete elastic modulus" },
                        "Modular ratio", Dimensionless );

                  // For a rectangular compression zone 300 mm wide with x = 150 mm, I_c/S_c =
                  // 3.375e8/3.375e6 = 100 mm = 2x/3. Ignoring the α_p term, z = 500 − 150 + 100 =
                  // 450 mm, which is d − x/3.
                  var z = Step( "z", d_pVar - x + ( I_c + modularRatio * I_pVar ) / S_c, "Lever arm of the tendons about the concrete compression", Millimeters ) with
                  {
                        Explanation = "The concrete compression acts $I_{c} / S_{c}$ from the neutral axis; the strain gradient across each strand adds $\\alpha_{p} I_{p} / S_{c}$."
                  };

                  // M is in kN·m and z·A_p is in mm³, so the conversion brings the result to MPa.
                  // For example, 200 kN·m / (450 mm · 1000 mm²) = 444 MPa.
                  StepExpr stress = Step( "σ_p", M / ( z * A_p ), "Tendon stress in the crack", KilonewtonMetrePerCubicMm_to_MPa ) with
                  {
                        Explanation = "Read at a crack: the concrete carries no tension, so the tendons balance the moment about the concrete compression."
                  };

                  return ElasticStressWalker.Agreed(
                        new StressReading.Walked( stress, "Cracked section (Stadium II)", [ M, d_pVar, x, I_c, I_pVar, S_c, A_p ], [ ] ), solved, WalkName, "tendon" );
            }

            return solved;
      }
}
