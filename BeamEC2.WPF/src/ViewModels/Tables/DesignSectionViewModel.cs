/*
 * Wraps one ConcreteDesignSection for the results tables and builds one CalculationViewModel for
 * each displayed result: MRd for each edge, VRd, wk for each edge, and both curvature variants for
 * each edge. Every wrapper gets the same cross-section view model, both edge reinforcements, two
 * empty strings and the section's XKey. The wrappers differ only in the calculation they read and
 * their quantity type. All members are get-only and set once in the constructor, so the whole
 * object is replaced rather than updated when the section's results change.
 */
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model.CodeCheck;
using BeamEC2.WPF.ViewModels.Reinforcement;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Tables;

public class DesignSectionViewModel : ViewModelBase
{
    /// <summary>
    /// Passes an empty string and null to ViewModelBase. The design section and cross-section view
    /// model are captured once here, so a later change of the selected cross section does not reach
    /// these wrappers.
    /// </summary>
    public DesignSectionViewModel(ConcreteDesignSection designSection, ICrossSectionViewModel<IConcreteSection> crossSectionViewModel) : base("", null)
    {
        DesignSection = designSection;

        // The _ue properties read UpperEdgeCalcs and the _le properties read LowerEdgeCalcs. The
        // reinforcement arguments are passed as upper edge then lower edge for every wrapper.
        MRd_ue = new CalculationViewModel<Torque>(
            designSection.UpperEdgeCalcs.MRd,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        MRd_le = new CalculationViewModel<Torque>(
            designSection.LowerEdgeCalcs.MRd,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        // VRd reads ShearCalcsULS, so it has one property rather than an upper/lower pair.
        VRd = new CalculationViewModel<Force>(
            designSection.ShearCalcsULS.VRd,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        wk_ue = new CalculationViewModel<Length>(
            designSection.UpperEdgeCalcs.wk,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        wk_le = new CalculationViewModel<Length>(
            designSection.LowerEdgeCalcs.wk,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        // Curvatures use a plain double rather than a UnitsNet quantity. The _II pair reads
        // Curvature_exclTensedConc and the _IIM pair reads Curvature_inclTensedConc.
        Curvature_II_ue = new CalculationViewModel<double>(
            designSection.UpperEdgeCalcs.SLSCalculations.Curvature_exclTensedConc,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        Curvature_II_le = new CalculationViewModel<double>(
            designSection.LowerEdgeCalcs.SLSCalculations.Curvature_exclTensedConc,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        Curvature_IIM_ue = new CalculationViewModel<double>(
            designSection.UpperEdgeCalcs.SLSCalculations.Curvature_inclTensedConc,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );

        Curvature_IIM_le = new CalculationViewModel<double>(
            designSection.LowerEdgeCalcs.SLSCalculations.Curvature_inclTensedConc,
            crossSectionViewModel,
            designSection.ReinforcementUpperEdge,
            designSection.ReinforcementLowerEdge,
            "",
            "",
            designSection.XKey
        );
    }

    public ConcreteDesignSection DesignSection { get; }
    public CalculationViewModel<Torque> MRd_ue { get; }
    public CalculationViewModel<Torque> MRd_le { get; }
    public CalculationViewModel<Force> VRd { get; }
    public CalculationViewModel<Length> wk_ue { get; }
    public CalculationViewModel<Length> wk_le { get; }
    public CalculationViewModel<double> Curvature_II_ue { get; }
    public CalculationViewModel<double> Curvature_II_le { get; }
    public CalculationViewModel<double> Curvature_IIM_ue { get; }
    public CalculationViewModel<double> Curvature_IIM_le { get; }
}
