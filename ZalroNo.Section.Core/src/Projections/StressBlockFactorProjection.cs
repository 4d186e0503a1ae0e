using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections
{
    /// <summary>
    /// The concrete stress block for the ultimate limit state.
    /// </summary>
    public static class StressBlockFactorProjection
    {
        /// <summary>
        /// The parabola-rectangle block when that is asked for; otherwise the
        /// rectangular block with the λ, η and narrowing-zone reduction of the
        /// design code's version, carrying the parabola-rectangle block with it.
        /// </summary>
        public static ConcreteUlsBlock UlsBlockFor(
            ConcreteGrade grade, Eurocode2DesignCode designCode, bool useParabolicRectangular)
        {
            // The parabola-rectangle block is returned on its own here. The rectangular block
            // below also carries it.
            if (useParabolicRectangular)
                return Parabola(grade);

            // λ and η are taken from the version using fck as a pressure in MPa.
            var fc = Pressure.FromMegapascals(grade.Fck_MPa);
            var version = designCode.Version;

            return new ConcreteUlsBlock.Rectangular(
                version.GetLambda(fc), version.GetEta(fc), version.NarrowingZoneReduction,
                Parabola(grade));
        }

        public static ConcreteUlsBlock.ParabolaRectangle Parabola(ConcreteGrade grade)
        {
            var fck = grade.Fck_MPa;
            // Strains and the exponent are all derived from fck in MPa.
            return new ConcreteUlsBlock.ParabolaRectangle(
                EC2Formulas.eps_c2(fck), EC2Formulas.eps_cu2(fck), EC2Formulas.n_parabolic_rectangular(fck));
        }
    }
}
