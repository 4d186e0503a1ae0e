using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    /// <summary>The reference axis for strain and curvature: the global origin.</summary>
    private static readonly Point ReferenceAxis = new(Length.Zero, Length.Zero);

    /// <summary>A count of concretes and of fibres.</summary>
    private readonly record struct Present(int Concretes, int Fibres);

    /// <summary>A concrete and the level of one of its faces.</summary>
    private readonly record struct Face(int Concrete, double Level_mm);

    /// <summary>An axial force and a moment, added and scaled as a pair.</summary>
    private readonly record struct Forces(double N, double M)
    {
        public static Forces operator +(Forces left, Forces right) => new(left.N + right.N, left.M + right.M);

        /// <summary>
        /// Only factor * forces is defined, so the factor must come first.
        /// </summary>
        public static Forces operator *(double factor, Forces forces) => new(factor * forces.N, factor * forces.M);
    }

    /// <summary>The axial, coupling and bending rigidities of a section, solved for the strain and curvature a pair of forces gives.</summary>
    private readonly record struct Rigidity(double RA, double RB, double RI)
    {
        /// <summary>
        /// A zero determinant makes Solve divide by zero, so the result is infinite or NaN rather
        /// than an exception.
        /// </summary>
        public double Determinant => RA * RI - RB * RB;

        /// <summary>
        /// Returns (strain, curvature). Example: RA = 2, RB = 0, RI = 3, N = 4, M = 6 gives a
        /// determinant of 6, a strain of 12 / 6 = 2 and a curvature of 12 / 6 = 2.
        /// </summary>
        public (double, double) Solve(Forces forces) =>
            ((RI * forces.N + RB * forces.M) / Determinant, (RB * forces.N + RA * forces.M) / Determinant);
    }

    private static CalcValue<ReciprocalLength> AverageCurvature(
        CalcValue<ReciprocalLength> uncrackedPart,
        CalcValue<ReciprocalLength> crackedPart,
        ref StepState state
    )
    {
        // When both parts are zero, the uncracked part is returned unchanged and no step is
        // recorded.
        return IsZero(uncrackedPart) && IsZero(crackedPart) ? uncrackedPart
            : (Expr.Step(
                symbol: new SymbolDef(@"\bar{\kappa}", ((NamedExpr)uncrackedPart.Expr).Symbol.Subscript),
                inner: state.zeta * crackedPart.Expr + (1.0 - state.zeta) * uncrackedPart.Expr,
                "Curvature between the uncracked and cracked states",
                UnitConversion.PerMetre
            ) with { EurocodeRef = "EC2 Eq. (7.18)" }).AsCalcValue<ReciprocalLength>();
    }

    /// <summary>
    /// Averages the two instants' centroid strains under the chain's current crack state.
    /// </summary>
    private static double AverageCentroidStrain(SectionDeformation uncrackedInstant, SectionDeformation crackedInstant, ref StepState state)
    {
        return state.share * crackedInstant.CentroidStrain + (1.0 - state.share) * uncrackedInstant.CentroidStrain;
    }

    private CalcValue<ReciprocalLength>? AverageToppingCurvature(CurvatureByCause uncracked, CurvatureByCause cracked, ref StepState state)
    {
        // Only averages when both instants have a topping curvature. If only one has it, that
        // value is used as is. If neither has it, the result is null.
        return uncracked.Topping.HasValue && cracked.Topping.HasValue ? AverageCurvature(uncracked.Topping!.Value, cracked.Topping!.Value, ref state) : uncracked.Topping ?? cracked.Topping;
    }

    private static CalcValue<ReciprocalLength>? AverageShrinkageCurvature(CurvatureByCause uncracked, CurvatureByCause cracked, ref StepState state)
    {
        // Unlike the topping, this gives null unless both instants have a differential-shrinkage
        // curvature.
        return uncracked.DifferentialShrinkage.HasValue && cracked.DifferentialShrinkage.HasValue
            ? AverageCurvature(uncracked.DifferentialShrinkage!.Value, cracked.DifferentialShrinkage!.Value, ref state)
            : null;
    }

    /// <summary>
    /// Combines the two instants' deformations under the chain's crack state: the given curvature
    /// parts with the averaged differential shrinkage, and the averaged centroid and slab strains.
    /// </summary>
    private static SectionDeformation AverageDeformation(CurvatureByCause parts, SectionDeformation uncracked, SectionDeformation cracked, ref StepState state)
    {
        var deformation = new SectionDeformation(
            parts with { DifferentialShrinkage = AverageShrinkageCurvature(uncracked.Curvature, cracked.Curvature, ref state) },
            AverageCentroidStrain(uncracked, cracked, ref state)
        );

        // The slab strain is only set when both instants have one; otherwise it stays null.
        deformation = deformation with { StrainAtSlabCentroid = uncracked.StrainAtSlabCentroid is { } uncrackedStrain && cracked.StrainAtSlabCentroid is { } crackedStrain
           ? new CalcExpr(Expr.Step(
                symbol: new SymbolDef(@"\bar{\varepsilon}", "c,slab"),
                inner: state.zeta * crackedStrain.Expr + (1.0 - state.zeta) * uncrackedStrain.Expr,
                "Composite strain at the precast slab centroid, weighted by the member's crack state",
                UnitConversion.Dimensionless),
            1)
           : null };

        return deformation;
    }

    /// <summary>Takes a component's contribution out of a total curvature; without a component the total is returned as is.</summary>
    private static CalcValue<ReciprocalLength> SplitCurvature(CalcValue<ReciprocalLength> total, CalcValue<ReciprocalLength>? component,
        string part, ref StepState state)
    {
        // With no component, no step is recorded.
        if (component is not { } contribution)
            return total;

        return Expr.Step(
            symbol: new SymbolDef(@"\kappa", part).Indexed(state.k),
            inner: total.Expr - contribution.Expr,
            "Curvature with the differential-shrinkage contribution assigned to its own part",
            UnitConversion.PerMetre
        ).AsCalcValue<ReciprocalLength>();
    }

    /// <summary>One trial solution: the active parts, their rigidity and resultants, and the strain and curvature it gives.</summary>
    private sealed record Trial(bool[] Active, Rigidity Rigidity, Forces Crack, Forces[][] IncrementResultants, Forces[] ActiveAreas, double StrainR, double Curvature_perMm, double[] FreeValues, double[] FreeSlopes);

    private sealed partial record SuddenOutcome(int Stage, double Age_days, double Modulus, Trial Trial, StepExpr Strain, StepExpr Curvature, StressField Field, ImmutableArray<CalcExpr> NoLaterCreep, StressField Differential)
    {
        // The backing fields of the properties the other part declares, set from this part's parameters.
        private readonly double cxn = Age_days;
        private readonly double cxo = Modulus;
        private readonly Trial cxp = Trial;
        private readonly StepExpr cxq = Strain;
        private readonly StepExpr cxr = Curvature;
        private readonly StressField cxs = Field;
        private readonly ImmutableArray<CalcExpr> cxt = NoLaterCreep;
        private readonly StressField cxu = Differential;
    }
}
