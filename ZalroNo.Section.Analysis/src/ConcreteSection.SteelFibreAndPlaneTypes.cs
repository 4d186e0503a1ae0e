/*
 * Converts each reinforcement fibre's steel law into tension and compression limits, then reports
 * how the current strain plane loads that fibre against them. Tension strain is negative and
 * compression positive throughout, so the sign of the fibre strain picks which limit applies.
 * Fibre strain is the context's linear strain plus a fixed prestrain offset. Small plane records
 * carry a seed, a step and an evaluated state whose residuals give a step's slope.
 */
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.Analysis.Services;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    private readonly partial record struct FailureCurvature;

    /// <summary>
    /// One side's end of linear behaviour: Strain is the signed limit, IsAnchorageCap marks a cap
    /// rather than a law kink, and YieldStrain is a positive magnitude, or null when the limit is a
    /// cap or fy/E is not positive.
    /// </summary>
    private readonly record struct SteelLimit(
        double Strain,
        bool IsAnchorageCap,
        double? YieldStrain);

    private readonly record struct SteelFibre(
        double X,
        double Y,
        double PrestrainOffset,
        ReinforcementElement Element,
        SteelLimit Tension,
        SteelLimit Compression,
        SteelStressStrainProfile Law)
    {
        public static SteelFibre Of(
            double x, double y, double prestrainOffset, ReinforcementElement element,
            SteelStressStrainProfile law)
        {
            double eps_y = law.YieldStrength.Pascals / law.ElasticModulus.Pascals;
            // Tension kinks are negative, so Max picks the one nearest zero; kinks {-0.01, -0.002,
            // 0.002} give -0.002 here and 0.002 for compression, and a side with no kinks gets an
            // infinite limit.
            double tensionKink = law.KinkStrains.Where(e => e < 0).DefaultIfEmpty(double.NegativeInfinity).Max();
            double compressionKink = law.KinkStrains.Where(e => e > 0).DefaultIfEmpty(double.PositiveInfinity).Min();

            SteelLimit Yielding(double kink, double yieldStrain) => new SteelLimit(kink, false, yieldStrain > 0 ? yieldStrain : null);

            // A zero cap disables the tension limit (infinite strain, no yield strain); a cap
            // reached no later than the kink, e.g. -0.001 against -0.002, ends the range as an
            // anchorage cap; otherwise the kink governs with yield at fy/E.
            SteelLimit tension = law.TensionAnchorageCapStrain switch
            {
                null => Yielding(tensionKink, eps_y),
                0 => new SteelLimit(double.NegativeInfinity, false, null),
                double capStrain when capStrain >= tensionKink => new SteelLimit(capStrain, true, null),
                _ => Yielding(tensionKink, eps_y),
            };
            // Mirrors the tension case with positive strains, so a cap governs when it is at or
            // below the compression kink.
            SteelLimit compression = law.CompressionAnchorageCapStrain switch
            {
                null => Yielding(compressionKink, eps_y),
                0 => new SteelLimit(double.PositiveInfinity, false, null),
                double capStrain when capStrain <= compressionKink => new SteelLimit(capStrain, true, null),
                _ => Yielding(compressionKink, eps_y),
            };
            return new SteelFibre(x, y, prestrainOffset, element, tension, compression, law);
        }

        /// <summary>The local fibre strain: the linear-strain-diagram value plus the (pre-tensioning) offset.</summary>
        private double StrainAt(MomentCurvatureContext ctx) => ctx.StrainAt(X, Y) + PrestrainOffset;

        /// <summary>The drop in steel stress from the fibre's state at zero concrete strain to its state under
        /// the current plane, in pascals.</summary>
        public double TensileStressFromZeroConcreteStrain(MomentCurvatureContext ctx)
        {
            return Law.GetStress(PrestrainOffset).Pascals - Law.GetStress(StrainAt(ctx)).Pascals;
        }

        /// <summary>The share of this fibre's linear range used by its current strain.</summary>
        public double ShareOfLinearRange(MomentCurvatureContext ctx)
        {
            double strain = StrainAt(ctx);
            // Divides by the signed limit of the side in use, so tension also gives a positive
            // ratio: -0.001 against -0.002 is 0.5; zero strain gives 0, and an infinite limit
            // gives 0 for any finite strain.
            return strain / (strain < 0 ? Tension.Strain : Compression.Strain);
        }

        public double? ShareOfTensionYield(MomentCurvatureContext ctx)
        {
            double strain = StrainAt(ctx);
            // Null outside tension or when the tension side is anchorage-capped; strain -0.0015
            // with eps_y 0.0025 gives 0.6.
            if (strain >= 0 || Tension.YieldStrain is not double eps_y) return null;
            return Math.Abs(strain) / eps_y;
        }

        public bool HasYielded(MomentCurvatureContext ctx)
        {
            double strain = StrainAt(ctx);
            // Compares the strain magnitude with the side's positive yield strain; a side without
            // one never counts as yielded.
            return strain < 0
                ? Tension.YieldStrain is double eps_y && -strain >= eps_y
                : Compression.YieldStrain is double eps_yc && strain >= eps_yc;
        }
        public CrackedRigidity WhyItsLinearRangeEnds(MomentCurvatureContext ctx)
        {
            // Zero strain selects the compression side, matching ShareOfLinearRange.
            SteelLimit limit = StrainAt(ctx) < 0 ? Tension : Compression;
            return limit.IsAnchorageCap switch
            {
                false => new CrackedRigidity.SteelYieldsBelowTheCrackingMoment(),
                true => Element switch
                {
                    ReinforcementElement.Bar => new CrackedRigidity.BarReachesItsAnchorageCapBelowTheCrackingMoment(),
                    ReinforcementElement.Strand => new CrackedRigidity.StrandReachesItsAnchorageCapBelowTheCrackingMoment(),
                },
            };
        }
    }

    private readonly record struct PlaneSeed(double EpsR, double KappaAcrossTheta)
    {
        public static PlaneSeed Of(MomentCurvaturePoint point) => new PlaneSeed(
            point.EpsR,
            point.KappaAcrossTheta);
    }

    
    private readonly record struct PlaneStep(double EpsR, double KappaAcrossTheta);

    /// <summary>
    /// Holds an evaluated plane with its residuals; SlopeAgainst with residuals 1000 N and 50 Nm
    /// and step (1e-4, 2e-3) gives -(0.1 + 0.1) = -0.2.
    /// </summary>
    private readonly record struct PlaneState(
        MomentCurvatureContext Context,
        LumpedForceResult Integrated,
        MomentCurvatureTangent Tangent,
        double AxialResidual_N,
        double MomentAcross_Nm)
    {
        /// <summary>
        /// Reads the plane back from the context, in the same form PlaneSeed.Of builds from a curve
        /// point.
        /// </summary>
        public PlaneSeed Plane => new PlaneSeed(Context.EpsR, Context.KappaAcrossTheta);

        /// <summary>The slope of the residual along a step, <c>−(N_resid·dε + M_resid·dκ)</c>.</summary>
        public double SlopeAgainst(PlaneStep step) => -(AxialResidual_N * step.EpsR + MomentAcross_Nm * step.KappaAcrossTheta);
    }

    private abstract partial record SwitchSolve
    {
        /// <summary>
        /// A private constructor means only records nested inside SwitchSolve can derive from it.
        /// </summary>
        private SwitchSolve()
        {
        }
    }
}
