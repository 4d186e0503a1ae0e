using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2
{
    /// <summary>
    /// A member's strand bond: the bond-strength ratio and the nominal strand diameter.
    /// </summary>
    public sealed record StrandBond(
        double BondStrengthRatio,
        double NominalDiameter_mm );

    /// <summary>
    /// A tie-face crack spacing, in millimetres.  Equality is componentwise.
    /// </summary>
    public readonly record struct TieFaceCrackSpacing( double Spacing_mm );

    /// <summary>
    /// The bonded tendons of a tie band, joined to the member's own strand bond.
    /// </summary>
    internal sealed record TieBandTendons(
        StrandBond Strands,
        CrackWidthNaFrame.BondedTendonBand Band )
    {
        /// <summary>
        /// Joins a tie-state band to the member's own strand bond, or <see langword="null"/> if
        /// there is no strand bond or the band carries no tendons.
        /// </summary>
        public static TieBandTendons? In( CrackWidthNaFrame.TieBand band, StrandBond strandBond ) => strandBond is not null && band.Tendons is { } tendons
            ? new( strandBond, tendons )
            : null;

        /// <summary>
        /// The bonded-tendon credit of this band: the band's (A_p,eff, φ_p) and the member's
        /// bond-strength ratio.
        /// </summary>
        public BondedTendonCredit Credit => new( Band.ApEff, Band.PhiP, Strands.BondStrengthRatio );

        /// <summary>
        /// Cover of the bonded tendons in this band, on the member's strand bond.
        /// </summary>
        public double Cover_mm => Band.Cover_mm( Strands );
    }

    /// <summary>
    /// Serviceability limit state per Eurocode 2 Part 1-1, Section 7.3.
    /// </summary>
    public static class UniformTensionFace
    {
        /// <summary>
        /// Relative tolerance within which the top-face spacing counts as a tie with the bottom one.
        /// </summary>
        private const double RoundingTieRelative = 1e-09;

        /// <summary>
        /// The tension face whose crack spacing is the larger.  The top face is chosen only when
        /// its spacing exceeds the bottom face's beyond <see cref="RoundingTieRelative"/>;
        /// otherwise the bottom face is returned.
        /// </summary>
        public static TensionFace WithTheLargerCrackSpacing( ConcreteSection section, CrackSpacingCoefficients coefficients )
        {
            // Kept in a local so the same bottom-face object that was measured is the one
            // returned.
            var bottomFace = TensionFace.Bottom( section );
            var spacingOfBottomFace_mm = Spacing_mm( section, bottomFace, coefficients );
            // Both faces go through the same coefficients and the same national-annex depth rule,
            // so only the face differs between the two spacings.
            var spacingOfTopFace_mm = Spacing_mm( section, TensionFace.Top( section ), coefficients );

            // The negated test sends ties and NaN spacings to the bottom face, since any
            // comparison with NaN is false. Example: with a bottom spacing of 200 mm, the top face
            // wins only above 200.0000002 mm. With a zero bottom spacing, any positive top spacing
            // wins.
            return !( spacingOfTopFace_mm > spacingOfBottomFace_mm * ( 1.0 + RoundingTieRelative ) )
                ? bottomFace
                : TensionFace.Top( section );
        }

        /// <summary>
        /// A tension face's crack spacing on its tie-stress band.
        /// </summary>
        private static double Spacing_mm(
            ConcreteSection section,
            TensionFace face,
            CrackSpacingCoefficients coefficients )
            => coefficients.Edition
                .BuildTieFaceCrackSpacing(
                    CrackWidthNaFrame.TieStateBand(
                        section,
                        face,
                        SLS.EffectiveTensionDepthRule.For( coefficients.NationalAnnex ) ),
                    coefficients.NationalAnnex,
                    coefficients.Bond,
                    coefficients.K1,
                    coefficients.Strands,
                    coefficients.RhoPEff )
                .Spacing_mm;
    }
}
