/*
 * Declares the exposure-class view model's state: a settings service, an output-variable list,
 * four strings and three flags, plus a ReactiveUI ObservableAsPropertyHelper field for the list,
 * each string and each flag.
 */
using System.Collections.Generic;
using BeamEC2.Model.Service;
using BeamEC2.WPF.ViewData.Variables;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class ExposureClassViewModel : ViewModelBase
{
    private readonly SettingsService _settingsService;
    
    private readonly List<OutputVariable> OutputList;
    private readonly string X0;
    private readonly string XC;
    private readonly string XD;
    private readonly string XS;
    
    private readonly bool IsDirectOutputWaterTightness;
    private readonly bool IsOutputChloridInducedTrue;
    private readonly bool IsOutputOfStrengthClassNominalVisible;

    /// <summary>
    /// Each helper holds the latest value emitted by an observable and raises a property-change
    /// notification when that value changes. These fields are not readonly, so they can be assigned
    /// after construction.
    /// </summary>
    private ObservableAsPropertyHelper<List<OutputVariable>> _outputListHelper;
    private ObservableAsPropertyHelper<string> _x0Helper;
    private ObservableAsPropertyHelper<string> _xcHelper;
    private ObservableAsPropertyHelper<string> _xdHelper;
    private ObservableAsPropertyHelper<string> _xsHelper;
    private ObservableAsPropertyHelper<bool> _isDirectOutputWaterTightnessHelper;
    private ObservableAsPropertyHelper<bool> _isOutputChloridInducedTrueHelper;
    private ObservableAsPropertyHelper<bool> _isOutputOfStrengthClassNominalVisibleHelper;
}
