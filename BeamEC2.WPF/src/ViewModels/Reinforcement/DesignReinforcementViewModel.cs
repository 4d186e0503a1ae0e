/*
 * Backs a reinforcement design panel. It reads and writes bar and stirrup diameters, covers,
 * spacings and aggregate size on the current beam's concrete material, and runs the design service
 * with the chosen options. Each setter builds a new concrete material with UpdateWith and passes
 * it to ModelService.RefreshModel, and each getter reads back through ModelService.BeamModel, so
 * the model service holds the state these properties show. When BeamModel changes,
 * UpdateAllCollections raises change notifications for the bound properties. Design runs share one
 * cancellation token source between the design and cancel commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using BeamEC2.Model;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.ViewModels.Material;
using MahApps.Metro.Controls;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;
using Serilog;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

/// <summary>
/// The validator given to the base class is what RaiseValidation consults when DesiredUtilization
/// is set.
/// </summary>
public class DesignReinforcementViewModel : ValidatableViewModelBase
{
    private readonly ConcreteDesignService _concreteDesignService;

    private readonly SettingsService _settingsService;

    /// <summary>
    /// _desiredUtilization holds whatever was typed, while _validDesiredUtilization holds the last
    /// value that passed validation and is the one sent to the design service; both start at 1.0,
    /// so design uses 1.0 until a valid value is entered.
    /// </summary>
    private double _desiredUtilization = 1.0;
    private double _validDesiredUtilization = 1.0;

    /// <summary>
    /// Null until the first design run, then the source of the most recent run, which both
    /// DesignReinforcement and CancelDesign cancel.
    /// </summary>
    private CancellationTokenSource? _designCts;

    public DesignReinforcementViewModel(ModelService? modelService = null, ConcreteDesignService? concreteDesignService = null,
        SettingsService? settingsService = null) : base(new DesignReinforcementValidator(), "Design Reinforcement")
    {
        // A passed-in service takes precedence over the locator; the null-forgiving operator only
        // silences the compiler, so a service missing from the locator shows up later as a
        // NullReferenceException on first use.
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        _concreteDesignService = concreteDesignService ?? Locator.Current.GetService<ConcreteDesignService>()!;
        _settingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;

        DesignReinforcementCommand = CreateObservableCommand(DesignReinforcement, nameof(DesignReinforcementCommand));
        CancelDesignCommand = CreateObservableCommand(CancelDesign, nameof(CancelDesignCommand));
        // The Fody ObservableAsProperty attribute lets IsExecuting drive IsDesigning, so the flag
        // mirrors whether the design command is running.
        DesignReinforcementCommand.IsExecuting.ToPropertyEx(this, x => x.IsDesigning);

        // WhenAnyValue emits the current BeamModel at subscription and again on every replacement,
        // so UpdateAllCollections also runs once during construction.
        ModelService.WhenAnyValue(x => x.BeamModel).Subscribe(UpdateAllCollections);

        var lengthUnit = _settingsService.WhenAnyValue(x => x.LengthUnitString);
        // The selector negates the flag, so the spacing inputs are editable only while minimum
        // spacings are not enforced.
        var isSpacingEditable = ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced, x => !x);
        // Each entry pairs a symbol and label with a display stream and a write-back callback. The
        // display stream takes the actual centre spacing, subtracts that edge's bar diameter and
        // converts the result to the settings unit. The callback reads the typed number in the
        // settings unit and stores it in the matching user-defined spacing property. The stream
        // re-evaluates only when the spacing itself changes; the diameter and unit are read at
        // that moment.
        MinimumSpacingsOutputVariables =
        [
            new("s" + "bar,upper".Sub(), "Free Bar Spacing, Upper Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualBarCenterSpacing)
                    .Select(ManualFreeBarSpacingUpperEdgeFromCenterToFace).Select(ManualFreeBarSpacingUpperEdgeFromFaceToCenter),
                v => UeUserdefinedBarSpacing = Length.From(v, _settingsService.LengthUnit), lengthUnit, isSpacingEditable),
            new("s" + "bar,lower".Sub(), "Free Bar Spacing, Lower Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualBarCenterSpacing)
                    .Select(ManualFreeBarSpacingLowerEdgeFromCenterToFace).Select(ManualFreeBarSpacingLowerEdgeFromFaceToCenter),
                v => LeUserdefinedBarSpacing = Length.From(v, _settingsService.LengthUnit), lengthUnit, isSpacingEditable),
            new("s" + "layer,upper".Sub(), "Free Layer Spacing, Upper Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing)
                    .Select(ManualFreeLayerSpacingUpperEdgeFromCenterToFace).Select(ManualFreeLayerSpacingUpperEdgeFromFaceToCenter),
                v => UeUserdefinedLayerSpacing = Length.From(v, _settingsService.LengthUnit), lengthUnit, isSpacingEditable),
            new("s" + "layer,lower".Sub(), "Free Layer Spacing, Lower Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing)
                    .Select(ManualFreeLayerSpacingLowerEdgeFromCenterToFace).Select(ManualFreeLayerSpacingLowerEdgeFromFaceToCenter),
                v => LeUserdefinedLayerSpacing = Length.From(v, _settingsService.LengthUnit), lengthUnit, isSpacingEditable),
        ];

        // Diameters stay editable regardless of the spacing flag, so a constant true stream is
        // used.
        var isEditable = Observable.Return(true);
        // Each diameter is shown in the settings unit and written back by a handler that converts
        // from that same unit; for example, 16 typed while the unit is millimetres becomes a 16 mm
        // diameter.
        ReinforcementDesignOutputVariables =
        [
            new("\\phi" + "upper".Sub(), "Bar Diameter, Upper Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.Ue_Diameter).Select(ReinforcementDiameterUpperEdgeToDouble),
                OnUeReinforcementDiameterChanged, lengthUnit, isEditable),
            new("\\phi" + "lower".Sub(), "Bar Diameter, Lower Edge",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.Le_Diameter).Select(ReinforcementDiameterLowerEdgeToDouble),
                OnLeReinforcementDiameterChanged, lengthUnit, isEditable),
            new("\\phi" + "shear".Sub(), "Stirrup Diameter",
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.Shear_Diameter).Select(ShearReinforcementDiameterToDouble),
                OnShearReinforcementDiameterChanged, lengthUnit, isEditable),
        ];
    }

    public ModelService ModelService { get; }

    public ReactiveCommand<Unit, Unit> DesignReinforcementCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelDesignCommand { get; }

    [ObservableAsProperty]
    public bool IsDesigning { get; }

    /// <summary>
    /// These four flags are passed unchanged to the design service. ULS and SLS design start on,
    /// while deflection design and minimum reinforcement without tension start off.
    /// </summary>
    [Reactive]
    public bool DesignULS { get; set; } = true;

    [Reactive]
    public bool DesignSLS { get; set; } = true;

    [Reactive]
    public bool DesignForDeflection { get; set; }

    [Reactive]
    public bool AddMinimumReinforcementWithoutTension { get; set; }

    /// <summary>
    /// Both lists are built once in the constructor and never replaced; only their streams emit new
    /// values.
    /// </summary>
    public List<OutputVariable> MinimumSpacingsOutputVariables { get; }
    public List<OutputVariable> ReinforcementDesignOutputVariables { get; }

    /// <summary>
    /// The setter raises validation but no property change notification.
    /// </summary>
    public double DesiredUtilization
    {
        get => _desiredUtilization;
        set
        {
            _desiredUtilization = value;
            // The raw value is always kept so the field shows what was typed, but only a valid
            // value replaces the one used for design.
            if (RaiseValidation(nameof(DesiredUtilization)).IsValid)
                _validDesiredUtilization = value;
        }
    }

    /// <summary>
    /// Async void because it runs as a command handler; every exception must be caught here, since
    /// nothing awaits this method and an escaping exception would reach the dispatcher.
    /// </summary>
    private async void DesignReinforcement()
    {
        try
        {
            // Cancelling the previous source first means a design started while another is still
            // running supersedes it, and the old token then reports cancellation instead of the
            // stale result surfacing warnings. The old source is replaced without being disposed.
            _designCts?.Cancel();
            _designCts = new CancellationTokenSource();
            // The token is captured before the call, so a later run that replaces _designCts does
            // not change which token this run observes.
            var ct = _designCts.Token;

            // Uses the last utilization that passed validation, so an invalid value typed into the
            // field never reaches the design.
            var result = _concreteDesignService.Design(ModelService.BeamModel, ModelService.Validation,
                ModelService.DesignSections, _validDesiredUtilization, DesignULS, DesignSLS, DesignForDeflection, AddMinimumReinforcementWithoutTension, ct);

            // Recorded for every design call that returns, even if the results below carry errors;
            // a cancelled or throwing design skips it.
            Telemetry.TrackFeatureUsage("Analysis.Completed");

            if (!result.LongitudinalReinforcementCalculation.IsSuccess)
            {
                // Single() requires exactly one error on a failed calculation; zero or several
                // errors throw here and end up in the general handler below instead of a warning.
                await CommonInteractions.ShowWarning.Handle(("Error in the design.",
                    result.LongitudinalReinforcementCalculation.Errors.Single().Message));
            }

            // Longitudinal and shear results are checked independently, so both warnings can be
            // shown one after the other for the same run.
            if (!result.ShearReinforcementCalculation.IsSuccess)
            {
                await CommonInteractions.ShowWarning.Handle(("Error in the design.",
                    result.ShearReinforcementCalculation.Errors.Single().Message));
            }

            // Any non-null deflection text is shown after the error dialogs above, so a single run
            // can open up to three dialogs in sequence.
            if (result.DeflectionWarning is not null)
            {
                await CommonInteractions.ShowWarning.Handle(
                    ("Deflection Warning", result.DeflectionWarning));
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other exception, including one thrown by Single() above or by a warning dialog,
            // goes to the shared error handler, while cancellation is swallowed silently by the
            // catch above.
            await CommonInteractions.HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Only the latest run's token is cancelled. The source stays in the field, so the next design
    /// run cancels it again, which has no further effect, before creating a new one.
    /// </summary>
    private void CancelDesign()
    {
        _designCts?.Cancel();
    }


    /// <summary>
    /// The setter passes only the named diameter argument to UpdateWith, so the other material
    /// values are carried over. This property and OnUeReinforcementDiameterChanged both write
    /// Ue_Diameter, one taking a Length and the other a number in the settings unit.
    /// </summary>
    public UnitsNet.Length UeReinforcementDiameter

    {
        get => ModelService.BeamModel.ConcreteMaterial.Ue_Diameter;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(ue_diameter: value));
    }

    public UnitsNet.Length LeReinforcementDiameter
    {
        get => ModelService.BeamModel.ConcreteMaterial.Le_Diameter;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(le_diameter: value));
    }

    public UnitsNet.Length ShearReinforcementDiameter
    {
        get => ModelService.BeamModel.ConcreteMaterial.Shear_Diameter;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(shear_diameter: value));
    }


    public UnitsNet.Length UeConcreteCover
    {
        // The getter shows the actual cover computed by the layout parameters, while the setter
        // writes the minimum cover of the user-defined exposure parameters; the displayed value
        // can therefore differ from the value entered.
        get => (UnitsNet.Length)ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualCover;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassUserdefParams_UpperEdge: ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_UpperEdge with
                {
                    MinimumCover = value
                }));
    }

    public UnitsNet.Length LeConcreteCover
    {
        get => (UnitsNet.Length)ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualCover;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassUserdefParams_LowerEdge: ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with
                {
                    MinimumCover = value
                }));
    }

    /// <summary>
    /// UpdateWith is called positionally here: seven defaults and then the value, so the cover goes
    /// into its eighth parameter. Reordering UpdateWith's parameters would silently move it.
    /// </summary>
    public UnitsNet.Length SideConcreteCover
    {
        get => ModelService.BeamModel.ConcreteMaterial.Side_ActualCover;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default, default, default, default, default, default, default, value));
    }


    /// <summary>
    /// The value is the ninth positional argument to UpdateWith, after eight defaults; the getter
    /// reads the actual bar centre spacing from the layout parameters, not the stored value.
    /// </summary>
    public UnitsNet.Length UeUserdefinedBarSpacing
    {
        get => ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualBarCenterSpacing;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default, default, default, default, default, default, default, default, value));
    }

    /// <summary>
    /// The value is the tenth positional argument to UpdateWith; the lower-edge counterpart of
    /// UeUserdefinedBarSpacing.
    /// </summary>
    public UnitsNet.Length LeUserdefinedBarSpacing
    {
        get => ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualBarCenterSpacing;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default, default, default, default, default, default, default, default, default, value));
    }


    /// <summary>
    /// The value is the eleventh positional argument to UpdateWith, and the getter reads the actual
    /// layer centre spacing.
    /// </summary>
    public UnitsNet.Length UeUserdefinedLayerSpacing
    {
        get => ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default, default, default, default, default, default, default, default, default, default, value));
    }

    /// <summary>
    /// The value is the twelfth positional argument to UpdateWith, the last position used in this
    /// class.
    /// </summary>
    public UnitsNet.Length LeUserdefinedLayerSpacing
    {
        get => ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default, default, default, default, default, default, default, default, default, default, default, value));
    }


    /// <summary>
    /// The four spacing output variables watch this same flag, negated, to decide whether they are
    /// editable.
    /// </summary>
    public bool IsMinimumSpacingsEnforced
    {
        get => ModelService.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced;
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
            isMinimumSpacingsEnforced: value));
    }

    /// <summary>
    /// Only the named aggregateSize argument is given, so the other material values pass through
    /// UpdateWith unchanged.
    /// </summary>
    public UnitsNet.Length AggregateSize
    {
        get => ModelService.BeamModel.ConcreteMaterial.AggregateSize;
        set =>
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                aggregateSize: value));
    }


    /// <summary>
    /// Every bound property reads through the current BeamModel, so all of them must be raised
    /// whenever the model is replaced; a property left out here keeps showing the old value.
    /// </summary>
    private void UpdateAllCollections(BeamModel model)
    {
        // The model argument is not used, because every getter reads ModelService.BeamModel
        // directly.
        this.RaisePropertyChanged(nameof(UeConcreteCover));
        this.RaisePropertyChanged(nameof(LeConcreteCover));
        this.RaisePropertyChanged(nameof(SideConcreteCover));
        this.RaisePropertyChanged(nameof(UeUserdefinedBarSpacing));
        this.RaisePropertyChanged(nameof(LeUserdefinedBarSpacing));
        this.RaisePropertyChanged(nameof(LeUserdefinedLayerSpacing));
        this.RaisePropertyChanged(nameof(UeUserdefinedLayerSpacing));
        this.RaisePropertyChanged(nameof(UeReinforcementDiameter));
        this.RaisePropertyChanged(nameof(LeReinforcementDiameter));
        this.RaisePropertyChanged(nameof(ShearReinforcementDiameter));
        this.RaisePropertyChanged(nameof(IsMinimumSpacingsEnforced));
        this.RaisePropertyChanged(nameof(AggregateSize));
    }

    

    /// <summary>
    /// Turns a centre-to-centre spacing into the clear spacing between bar faces by subtracting one
    /// bar diameter, for example 60 mm centres with 20 mm bars give 40 mm clear.
    /// </summary>
    private Length ManualFreeBarSpacingUpperEdgeFromCenterToFace(Length x) =>
        x - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    /// <summary>
    /// Only converts to the display unit; no diameter is added back, so this is not the inverse of
    /// the conversion above.
    /// </summary>
    private double ManualFreeBarSpacingUpperEdgeFromFaceToCenter(Length x) => x.As(_settingsService.LengthUnit);

    /// <summary>
    /// Same as the upper-edge version but subtracts the lower-edge layout diameter.
    /// </summary>
    private Length ManualFreeBarSpacingLowerEdgeFromCenterToFace(Length x) =>
        x - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double ManualFreeBarSpacingLowerEdgeFromFaceToCenter(Length x) => x.As(_settingsService.LengthUnit);

    /// <summary>
    /// Layer spacing also subtracts the bar diameter of the same edge; for example, 50 mm layer
    /// centres with 16 mm bars display as 34 mm.
    /// </summary>
    private Length ManualFreeLayerSpacingUpperEdgeFromCenterToFace(Length x) =>
        x - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double ManualFreeLayerSpacingUpperEdgeFromFaceToCenter(Length x) => x.As(_settingsService.LengthUnit);

    /// <summary>
    /// Lower-edge layer spacing subtracts the lower-edge layout diameter; for example, 45 mm
    /// centres with 12 mm bars give 33 mm.
    /// </summary>
    private Length ManualFreeLayerSpacingLowerEdgeFromCenterToFace(Length x) =>
        x - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
    private double ManualFreeLayerSpacingLowerEdgeFromFaceToCenter(Length x) => x.As(_settingsService.LengthUnit);


    /// <summary>
    /// The settings unit is read when the diameter stream emits, not when the unit setting changes.
    /// </summary>
    private double ReinforcementDiameterUpperEdgeToDouble(Length x) => x.As(_settingsService.LengthUnit);
    private void OnUeReinforcementDiameterChanged(double value)
    {
        // The number is read in the unit currently chosen in settings, so it has to be converted
        // with that same unit that was used to display it.
        var length = UnitsNet.Length.From(value, _settingsService.LengthUnit);
        ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(ue_diameter: length));
    }

    private double ReinforcementDiameterLowerEdgeToDouble(Length x) => x.As(_settingsService.LengthUnit);
    /// <summary>
    /// Reads the number in the current settings unit and writes it as the lower-edge diameter; for
    /// example, 0.02 with metres selected becomes 20 mm.
    /// </summary>
    private void OnLeReinforcementDiameterChanged(double value)
    {
        var length = UnitsNet.Length.From(value, _settingsService.LengthUnit);
        ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(le_diameter: length));
    }

    private double ShearReinforcementDiameterToDouble(Length x) => x.As(_settingsService.LengthUnit);
    /// <summary>
    /// Same conversion as the edge diameters, but it writes the stirrup diameter through the
    /// shear_diameter argument.
    /// </summary>
    private void OnShearReinforcementDiameterChanged(double value)
    {
        var length = UnitsNet.Length.From(value, _settingsService.LengthUnit);
        ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(shear_diameter: length));
    }
}
