/*
 * Private helper types for the section's slice tracing and moment-curvature analysis. SliceThread
 * builds a chain of solved envelope points from slice roots that share one crossing sense, keeping
 * where the chain began and where it last grew. UncrackedLine blends a cracked state with the
 * uncracked line between the zero and cracking states. The weight for that blend is a ζ supplied
 * by one of the DistributionCoefficient variants. CurvatureAnchors and FailureCurvature only carry
 * values.
 */
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection {
    private readonly partial record struct SliceRoot(Angle Theta, SolvedEnvelopePoint Point, SliceCrossing Sense);

    private sealed class SliceThread {
        /// <summary>
        /// The first root fixes the sense and the start; First and Last begin equal, and only
        /// LastTheta and LastLevel can later move.
        /// </summary>
        public SliceThread(SliceRoot first, int level) {
            Sense = first.Sense;
            Vertices = [first.Point];
            FirstTheta = first.Theta;
            FirstLevel = level;
            LastTheta = first.Theta;
            LastLevel = level;
        }

        public SliceCrossing Sense { get; }
        public List<SolvedEnvelopePoint> Vertices { get; }

        public Angle FirstTheta { get; }
        public int FirstLevel { get; }

        public Angle LastTheta { get; set; }
        public int LastLevel { get; set; }
    }

    private readonly record struct UncrackedLine(
        MomentCurvaturePoint AtZero,
        MomentCurvaturePoint AtCracking,
        Angle Theta
    ) {
        /// <summary>
        /// Projects both moment components onto the signed moment about Theta, in newton metres, so
        /// all three states are compared on one axis.
        /// </summary>
        private double MomentOf(MomentCurvaturePoint point) =>
            UnsymmetricBending.SignedMomentAbout(Theta, point.M_x, point.M_y).NewtonMeters;

        public MomentCurvaturePoint MeanWith(
            MomentCurvaturePoint cracked,
            double zeta
        ) {
            double crackedMoment = MomentOf(cracked);
            // The fraction of the way from the zero-state moment to the cracking moment that the
            // cracked moment sits at; the two anchor moments must differ. For example, anchors of
            // 0 and 10 with a cracked moment of 5 give 0.5.
            double shareOfTheCrackingState =
                (crackedMoment - MomentOf(AtZero)) / (MomentOf(AtCracking) - MomentOf(AtZero));

            // Weights the cracked value by ζ and the uncracked line value at that share by 1 − ζ.
            // For example, ζ 0.6, anchors 0 and 2, share 0.5 and cracked 5 give 0.6·5 + 0.4·1 =
            // 3.4.
            double Between( double atZero, double atCracking, double crackedValue ) =>
                zeta * crackedValue + (1 - zeta) * (atZero + shareOfTheCrackingState * (atCracking - atZero));

            // Only the curvatures and EpsR are blended; the moments and every other member stay
            // those of the cracked point.
            return cracked with {
                Kappa = Between(AtZero.Kappa, AtCracking.Kappa, cracked.Kappa),
                KappaAcrossTheta =
                    Between(AtZero.KappaAcrossTheta, AtCracking.KappaAcrossTheta, cracked.KappaAcrossTheta),
                EpsR = Between(AtZero.EpsR, AtCracking.EpsR, cracked.EpsR)
            };
        }
    }

    private abstract record DistributionCoefficient {
        /// <summary>Fully cracked: <c>ζ = 1</c> throughout.</summary>
        public sealed record FullyCracked : DistributionCoefficient {
            public override double At(
                double moment_Nm,
                MomentCurvatureContext cracked
            ) => 1.0;
        }

        /// <summary>From the cracking moment:
        /// <c>ζ = 1 − β·(M_cr/M)²</c>, with <c>β = 1.0</c>.</summary>
        public sealed record FromTheFlexureMomentRatio( double M_cr_Nm ) : DistributionCoefficient {
            public override double At( double moment_Nm, MomentCurvatureContext cracked ) {
                // For example, M_cr 10 and M 20 give a ratio of 0.5, so ζ = 0.75; at M equal to
                // M_cr, ζ = 0.
                double ratio = M_cr_Nm / moment_Nm;
                return 1.0 - 1.0 * ratio * ratio;
            }
        }

        /// <summary>From the tension steel stress at zero concrete strain, with
        /// <c>ζ = 1 − β·(σ_sr/σ_s)²</c> and <c>β = 1.0</c>.</summary>
        /// <remarks>
        /// While <c>σ_s ≤ σ_sr</c> the ratio is held at 1, so <c>ζ = 0</c>.
        /// </remarks>
        public sealed record FromTheSteelStressRatio( SteelFibre TensionSteel, double Sigma_sr_Pa )
            : DistributionCoefficient {
            private const double AtFirstCracking = 1.0;

            public override double At(
                double moment_Nm,
                MomentCurvatureContext cracked
            ) {
                double sigma_s = TensionSteel.TensileStressFromZeroConcreteStrain(cracked);
                // Above σ_sr, for example σ_sr 200 MPa and σ_s 400 MPa, the ratio is 0.5, so ζ =
                // 0.75.
                double ratio = sigma_s <= Sigma_sr_Pa ? AtFirstCracking : Sigma_sr_Pa / sigma_s;
                return 1.0 - 1.0 * ratio * ratio;
            }
        }

        /// <summary>
        /// The private constructor limits the variants to the records nested here.
        /// </summary>
        private DistributionCoefficient() { }

        /// <param name="moment_Nm">
        /// The bending moment, used by the moment ratio.
        /// </param>
        /// <param name="cracked">
        /// The cracked state, used by the steel stress ratio.
        /// </param>
        public abstract double At( double moment_Nm, MomentCurvatureContext cracked );
    }

    private readonly record struct CurvatureAnchors(
        double EI_uncracked,
        Torque CrackingMomentSchedule,
        MomentCurvatureCrackingPoint Cracking,
        double KappaCrSchedule,
        double KappaU,
        double KappaHeldOnTheta
    );

    private readonly partial record struct FailureCurvature(double Kappa);
}
