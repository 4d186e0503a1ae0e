/*
 * Draws straight reference lines of constant stiffness on a moment–curvature plot. Each line
 * starts at zero curvature at the moment the analysis reports there, and rises with slope EI until
 * it reaches the maximum moment or the maximum curvature, whichever comes first. The uncracked
 * line is always produced. The cracked line is produced only when a cracked stiffness is supplied.
 */
namespace ZalroNo.Section.Core.Projections
{
    using ZalroNo.Section.Analysis;

    public static class EIReferenceLineProjector
    {
        public static (Line Uncracked, Line? Cracked)? ProjectFromZeroCurvatureMoment(
            MomentCurvatureResults results, double mMaxKNm)
        {
            // Projection needs a first point at exactly zero curvature to anchor the lines; an
            // empty result or a nonzero first curvature yields null rather than a guessed
            // intercept.
            if (results.Points.Length == 0 || results.Points[0].Kappa != 0.0)
            {
                return null;
            }

            double mAtZeroCurvatureKNm = results.SignedMomentAboutTheta(results.Points[0]).KilonewtonMeters;
            return ComputeLines(results.EI_uncracked, results.EI_cracked, mAtZeroCurvatureKNm, results.KappaMax, mMaxKNm);
        }

        public static (Line Uncracked, Line? Cracked) ComputeLines(
            double EI_uncracked_NmSq,
            double? EI_cracked_NmSq,
            double mAtZeroCurvatureKNm,
            double kMax,
            double mMaxKNm)
        {
            var uncracked = LineFrom(mAtZeroCurvatureKNm, EI_uncracked_NmSq, mMaxKNm, kMax);
            return (uncracked, EI_cracked_NmSq is { } ei ? LineFrom(mAtZeroCurvatureKNm, ei, mMaxKNm, kMax) : null);
        }

        private static Line LineFrom(double mAtZeroCurvatureKNm, double ei, double mMaxKNm, double kMax)
        {
            // The target is measured as a rise above the starting moment, so a line starting at 20
            // kNm with mMax 100 kNm must climb 80 kNm.
            double endKappa = EndKappa(ei, mMaxKNm - mAtZeroCurvatureKNm, kMax);
            return new Line(
                new Endpoint(0.0, mAtZeroCurvatureKNm),
                new Endpoint(endKappa, mAtZeroCurvatureKNm + (ei * endKappa / 1000.0)));
        }

        private static double EndKappa(double ei, double mMaxKNm, double kMax)
        {
            // Uses the curvature where the line reaches the target, clamped into [0, kMax]:
            // 100·1000/2e7 = 0.005, kept if kMax is 0.01. Zero or negative EI cannot reach the
            // target, so the line runs to kMax.
            return ei <= 0.0 ? kMax : Math.Clamp(mMaxKNm * 1000.0 / ei, 0.0, kMax);
        }

        public readonly record struct Endpoint(double Kappa, double M_kNm);

        public readonly record struct Line(Endpoint Start, Endpoint End);
    }
}
