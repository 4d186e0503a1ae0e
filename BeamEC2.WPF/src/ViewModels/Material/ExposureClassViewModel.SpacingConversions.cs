/*
 * Turns lengths into reinforcement spacing values for the exposure class view model. The length
 * helpers subtract the current upper- or lower-edge reinforcement diameter from a given length.
 * The Double helpers turn a length into a plain number in the length unit chosen in the settings
 * service.
 */
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Model.Service;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class ExposureClassViewModel : ViewModelBase
{
    /// <summary>
    /// The diameter is read from the model on each call, so the result follows the current layout;
    /// for example, 100 mm minus a 16 mm bar gives 84 mm.
    /// </summary>
    private UnitsNet.Length MaxBarSpacingUpper(UnitsNet.Length x) => x - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    /// <summary>
    /// The edge plays no part here: 84 mm becomes 8.4 when the chosen unit is centimetres.
    /// </summary>
    private double MaxBarSpacingUpperDouble(UnitsNet.Length x) => x.As(_settingsService.LengthUnit);
    private UnitsNet.Length MaxBarSpacingLower(UnitsNet.Length x) => x - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double MaxBarSpacingLowerDouble(UnitsNet.Length x) => x.As(_settingsService.LengthUnit);
    /// <summary>
    /// For the same edge this gives the same result as the matching bar spacing helper.
    /// </summary>
    private UnitsNet.Length MaxLayerSpacingUpper(UnitsNet.Length x) => x - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double MaxLayerSpacingUpperDouble(UnitsNet.Length x) => x.As(_settingsService.LengthUnit);
    private UnitsNet.Length MaxLayerSpacingLower(UnitsNet.Length x) => x - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double MaxLayerSpacingLowerDouble(UnitsNet.Length x) => x.As(_settingsService.LengthUnit);

}
