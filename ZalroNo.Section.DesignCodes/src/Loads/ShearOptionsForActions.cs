using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Loads
{
    /// <summary>
    /// Carries one design action case into the shear and torsion options: the axial
    /// force, the smaller carried shear and, for shear, the moment pair.
    /// </summary>
    internal static class ShearOptionsForActions
    {
        /// <summary>
        /// Only N, the shear and the moments are replaced. Every other option is carried over
        /// unchanged by the with expression.
        /// </summary>
        public static ShearCalculationOptions For(this ShearCalculationOptions options, UlsDesignActions actions) => options with
        {
            AppliedAxialForce = actions.N,
            AppliedShearForce = ShearDemands.SmallerCarried(actions.Vy, actions.Vx),
            AppliedMoments = actions.Moments(),
        };

        /// <summary>
        /// The actions' moment pair for the shear check.
        /// </summary>
        public static SectionMoments Moments(this UlsDesignActions actions) => new(actions.Mx, actions.My);

        /// <summary>
        /// The torsion options take the axial force and the smaller carried shear but no moment
        /// pair.
        /// </summary>
        public static TorsionCalculationOptions For(this TorsionCalculationOptions options, UlsDesignActions actions) => options with
        {
            AppliedAxialForce = actions.N,
            AppliedShearForce = ShearDemands.SmallerCarried(actions.Vy, actions.Vx),
        };
    }
}
