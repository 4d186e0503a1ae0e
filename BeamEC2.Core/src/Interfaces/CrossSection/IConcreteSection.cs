/*
 * Describes a concrete section: its web width, height, area, second moment of area and self
 * weight. It also supplies calculations for notional size from drying exposure and for required
 * shear reinforcement per spacing.
 */
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using UnitsNet;

namespace BeamEC2.Core.Interfaces.CrossSection
{
    public interface IConcreteSection
    {
        Length WebWidth { get; }
        Length Height { get; }
        string SectionType { get; }
        Area Area { get; }
        AreaMomentOfInertia SecondMomentOfArea { get; }
        ForcePerLength SelfWeight { get; }
        /// <summary>
        /// Separate calculation sets are kept for tension at the upper edge and at the lower edge.
        /// </summary>
        ConcreteSectionCalculationsBase UpperEdgeTensionCalculations { get; }
        ConcreteSectionCalculationsBase LowerEdgeTensionCalculations { get; }

        Calculation<Length> Get_h0(DryingExposed dryingExposed);

        Calculation<Length> Get_Asw_s_Rqd(ConcreteMaterial concrete, Force VmaxAbsULS, Length z);
    }
}
