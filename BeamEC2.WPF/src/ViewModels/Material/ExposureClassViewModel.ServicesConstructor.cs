/*
 * Builds the exposure-class view model from its injected services: it stores them, creates child
 * view models that share the same model service, settings and host screen, and wires reactive
 * pipelines between the UI and the beam model. Two lists of editable output variables describe the
 * inputs: one has separate upper and lower entries, the other has only upper entries that stand
 * for both edges. UseUpperAndLowerEdge picks which list feeds each exposed property. When a
 * selected variable holds a number, its subscription converts it from the settings length unit,
 * remembers it in a captured local and writes it into the concrete material through
 * ModelService.RefreshModel. When the layout is switched, the remembered entries are put back into
 * the newly selected variables, and a unit-system change reloads the view model from the model
 * while the listener flags are raised.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Akavache;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using UnitsNet;
using UnitsNet.Units;
using BeamEC2.WPF.Models;
using BeamEC2.Model.Service;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.WPF.Services;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class ExposureClassViewModel : ViewModelBase
{
    /// <summary>
    /// The two LongitudinalReinforcementService parameters are kept apart by position only: the
    /// first is stored as the top-bar service and the second as the bottom-bar service.
    /// </summary>
    public ExposureClassViewModel(ModelService modelService,
                                  WpfSettingsService settingsService,
                                  LongitudinalReinforcementService topBarService,
                                  LongitudinalReinforcementService botBarService,
                                  ShearReinforcementService shearReinforcementService,
                                  ITelemetryService telemetryService,
                                  IScreen? screen = null) : base(screen)
    {
        // Every child view model and pipeline below reads this same ModelService, so they all see
        // and change one beam model.
        ModelService = modelService;
        _settingsService = settingsService;
        _topBarService = topBarService;
        _botBarService = botBarService;
        _shearReinforcementService = shearReinforcementService;
        _telemetryService = telemetryService;

        // The child view models are created before any subscription is wired, so the handlers
        // below can reach them, such as operatingConditionViewModel in the unit-change handler.
        calculationSettingsViewModel = new CalculationSettingsViewModel(ModelService, _settingsService, HostScreen);
        eurocodeParametersViewModel = new EurocodeParametersViewModel(ModelService, _settingsService, HostScreen);
        baselineEdgeViewModel = new BaselineEdgeViewModel(ModelService, _settingsService, HostScreen);
        concreteMaterialViewModel = new ConcreteMaterialViewModel(ModelService, _settingsService, HostScreen);
        reinforcedConcreteSectionViewModel = new ReinforcedConcreteCrossSectionViewModel(ModelService, _settingsService, HostScreen);
        // This child view model gets no settings service, unlike the others; the unit-change
        // handler reads its OccLimitStateRequirement.
        operatingConditionViewModel = new OperatingConditionViewModel(ModelService, HostScreen);
        // The reinforcement detailing child receives both bar services, top first and bottom
        // second, in the same order as this constructor's parameters.
        reinforcementDetailingViewModel = new LongitudinalReinforcementViewModel(ModelService, _topBarService, _botBarService, HostScreen);
        shearReinforcementDetailingViewModel = new ShearReinforcementViewModel(ModelService, _shearReinforcementService, HostScreen);

        // With notifyOnInitialValue false the handler does not run during construction. It runs
        // only on later changes of SelectedUnitSystem.
        settingsUpdatedSubscription = _settingsService.WhenPropertyChanged(x => x.SelectedUnitSystem, notifyOnInitialValue: false).Subscribe(
            _ =>
            {
                // WARNING: This will trigger a viewmodel update and update the unit
                BlockTextChangeListner = true;
                // Both flags are raised before the update and stay raised until it returns, so
                // they cover the whole refresh.
                BlockOptionalAutoTextChangeListner = true;
                // The refresh passes the operating-condition requirement as it stands at the
                // moment the unit system changes.
                UpdateByModel(ModelService, operatingConditionViewModel.OccLimitStateRequirement);
                // The flags are lowered only after UpdateByModel has returned, in the reverse of
                // the order they were raised.
                BlockOptionalAutoTextChangeListner = false;
                BlockTextChangeListner = false;
            }
        );

        // The interaction takes no input and answers with a bool.
        SelectedUnitSystemChanged = new Interaction<Unit, bool>();

        // ReactiveUI asks the most recently registered handler first, so a handler registered
        // later on this interaction would be consulted before this one.
        SelectedUnitSystemChanged.RegisterHandler(
            context =>
            {
                // This handler answers every request with false.
                context.SetOutput(false);
            }
        );

        // WhenAnyValue also emits the current value on subscription, so the control visibility is
        // set once at construction and again on every toggle.
        this.WhenAnyValue(vm => vm.UseUpperAndLowerEdge)
            .Subscribe(_ =>
            {
                bool isUpperAndLower = _;
                SetExposureClassInputParamsControlVisibility(isUpperAndLower);
            });

        // These locals hold the last manual entries. The selector and subscription lambdas below
        // capture them, and they live as long as those lambdas do. A value equal to default (a
        // zero length) counts as no entry, and the list's default variable is shown instead.
        Length latestManualMinimumConcreteCover_UpperEdge = default;
        Length latestManualMinimumConcreteCover_LowerEdge = default;
        Length latestManualMinimumConcreteCoverSide = default;
        // Crack safety is kept as a plain double, so 0.0 counts as no entry.
        double latestManualCrackSafety_UpperEdge = default;
        // The crack-safety subscription writes this value together with the upper value from the
        // same single entry.
        double latestManualCrackSafety_LowerEdge = default;

        // This list is used when the upper and lower edges have separate inputs, and it has an
        // _UpperEdge and a _LowerEdge entry for each quantity. The length defaults pick a number
        // for the current unit, build a Length in that unit and convert it to millimetres. For
        // example, Meter gives 0.150 m, which becomes 150. Millimeter gives 150 mm, which also
        // becomes 150. Any other unit falls to 0.150 in that unit, so Centimeter gives 1.5.
        var exposureClassOutputVariables_UpperAndLower = new List<OutputVariable> {
            // This is the UI way of initializing a variable
            new OutputVariable("exposedArea_UpperEdge")
            {
                // VariableWithName finds each entry by its constructor name. The Label is shown
                // text, and ValueAsStringFunc formats the exposure-class data, with lengths
                // converted to the current settings length unit at formatting time.
                Label = "Exposed area",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.ExposedArea}",
                DefaultText = "Enter index 1..32",
                DefaultValue = 1
            },
            new OutputVariable("exposedArea_LowerEdge")
            {
                Label = "Exposed area",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.ExposedArea}",
                DefaultText = "Enter index 1..32",
                DefaultValue = 1
            },
            new OutputVariable("freeBarSpacing_UpperEdge")
            {
                Label = "Free bar spacing",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit)}",
            },
            new OutputVariable("freeBarSpacing_LowerEdge")
            {
                Label = "Free bar spacing",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit)}",
            },
            new OutputVariable("FreeBarSpacingBetweenLongitudinalBars_UpperEdge"){
                Label = "Free spacing of long. bars",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value [mm]",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.150,
                        UnitsNet.Units.LengthUnit.Millimeter => 150,
                        _ => 0.150
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("FreeBarSpacingBetweenLongitudinalBars_LowerEdge"){
                Label = "Free spacing of long. bars",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value [mm]",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.150,
                        UnitsNet.Units.LengthUnit.Millimeter => 150,
                        _ => 0.150
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("minimumConcreteCover_UpperEdge")
            {
                Label = "Min. cover",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCover.ToUnit(_settingsService.LengthUnit)}",
                DefaultText = "Enter value [mm]",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("minimumConcreteCover_LowerEdge")
            {
                Label = "Min. cover",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCover.ToUnit(_settingsService.LengthUnit)}",
                DefaultText = "Enter value [mm]",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,

            },
            new OutputVariable("windrainEffect_UpperEdge")
            {
                Label = "Windrain effect",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.HasWindrainEffect}",
                DefaultText = "Enter index 0..3",
                DefaultValue = false
            },
            new OutputVariable("minimumConcreteCoverToSide_UpperEdge")
            {
                Label = "Min. cover to side (winddrain)",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCoverToSideWithWinddrain.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("minimumConcreteCoverToSide_LowerEdge")
            {
                Label = "Min. cover to side (winddrain)",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCoverToSideWithWinddrain.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("fcdEffectiveHeight_UpperEdge")
            {
                Label = "Effective height for fcd",
                ValueAsStringFunc =
                    (exposureClassData) =>
                        $"{exposureClassData.EffectiveHeightForEstimatingDesignValueOfConcreteStrengthForSlenderness.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = 0.700,
            },
            new OutputVariable("fcdEffectiveHeight_LowerEdge")
            {
                Label = "Effective height for fcd",
                ValueAsStringFunc =
                    (exposureClassData) =>
                        $"{exposureClassData.EffectiveHeightForEstimatingDesignValueOfConcreteStrengthForSlenderness.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = 0.700,
            },
            new OutputVariable("crackSafetyFactor_UpperEdge")
            {
                Label = "Crack safety factor",
                ValueAsStringFunc = (exposureClassData) => $"{exposureClassData.CrackSafetyFactor}",
                DefaultText = "Enter value",
                DefaultValue = 0.600,
            },
            new OutputVariable("crackSafetyFactor_LowerEdge")
            {
                Label = "Crack safety factor",
                ValueAsStringFunc = (exposureClassData) => $"{exposureClassData.CrackSafetyFactor}",
                DefaultText = "Enter value",
                DefaultValue = 0.600,
            }
        };

        // This list is used when one set of values covers both edges, and it holds only _UpperEdge
        // names. So "_UpperEdge" here means the shared value, and lookups of _LowerEdge names are
        // made against a list that has none.
        var exposureClassOutputVariables_Same = new List<OutputVariable> {
            // This is the UI way of initializing a variable
            new OutputVariable("exposedArea_UpperEdge")
            {
                // The entries mirror the upper entries of the two-edge list. Because they are
                // separate instances, a value entered in one list is not seen in the other.
                Label = "Exposed area",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.ExposedArea}",
                DefaultText = "Enter index 1..32",
                DefaultValue = 1
            },
            new OutputVariable("freeBarSpacing_UpperEdge")
            {
                Label = "Free bar spacing",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit)}",
        },
            new OutputVariable("FreeBarSpacingBetweenLongitudinalBars_UpperEdge"){
            Label = "Free spacing of long. bars",
                ValueAsStringFunc = (exposureClass) => $"{exposureClass.FreeBarSpacingBetweenLongitudinalBars.ToUnit(_settingsService.LengthUnit)}",
                DefaultText = "Enter value [mm]",

                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.150,
                        UnitsNet.Units.LengthUnit.Millimeter => 150,
                        _ => 0.150
                    }, _settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("minimumConcreteCover_UpperEdge")
            {
                Label = "Min. cover",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCover.ToUnit(_settingsService.LengthUnit)}",
                DefaultText = "Enter value [mm]",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("windrainEffect_UpperEdge")
            {
                Label = "Windrain effect",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.HasWindrainEffect}",
                DefaultText = "Enter index 0..3",
                DefaultValue = false
            },
            new OutputVariable("minimumConcreteCoverToSide_UpperEdge")
            {
                Label = "Min. cover to side (winddrain)",
                ValueAsStringFunc = (exposureClassData) =>
                    $"{exposureClassData.MinimumConcreteCoverToSideWithWinddrain.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = new Length(_settingsService.LengthUnit switch{
                        UnitsNet.Units.LengthUnit.Meter => 0.053,
                        UnitsNet.Units.LengthUnit.Millimeter => 53,
                        _ => 0.053
                    },_settingsService.LengthUnit).To(LengthUnit.Millimeter).Value,
            },
            new OutputVariable("fcdEffectiveHeight_UpperEdge")
            {
                Label = "Effective height for fcd",
                ValueAsStringFunc =
                    (exposureClassData) =>
                        $"{exposureClassData.EffectiveHeightForEstimatingDesignValueOfConcreteStrengthForSlenderness.ToUnit(_settingsService.LengthUnit):0.00} {_settingsService.LengthUnit.Name()}",
                DefaultText = "Enter value",
                DefaultValue = 0.700,
            },
            new OutputVariable("crackSafetyFactor_UpperEdge")
            {
                Label = "Crack safety factor",
                ValueAsStringFunc = (exposureClassData) => $"{exposureClassData.CrackSafetyFactor}",
                DefaultText = "Enter value",
                DefaultValue = 0.600,
            }
        };

        // These hold the last free bar spacing entries as Length values in the settings unit. They
        // are what the subscriptions below hand to the model.
        Length latestManualFreeBarSpacingUpperEdge = default;
        Length latestManualFreeBarSpacingLowerEdge = default;

        // The lambda runs only when UseUpperAndLowerEdge changes, including its initial emission.
        // ToProperty exposes the chosen variable as a read-only reactive property.
        this.FreeBarSpacingBetweenLongitudinalBars_UpperOrSameEdge_Editable = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // In both lists the upper name exists, so this lookup resolves in either layout.
                return GetExposureClassOutputVariables(useUpperAndLower).VariableWithName("FreeBarSpacingBetweenLongitudinalBars_UpperEdge")!;
            }
        ).ToProperty(this, nameof(FreeBarSpacingBetweenLongitudinalBars_UpperOrSameEdge_Editable));

        // This picks the lower-edge free bar spacing variable from whichever list the layout
        // selects.
        this.FreeBarSpacingBetweenLongitudinalBars_LowerOrSameEdge_Editable = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // The lookup is made against the list that the current UseUpperAndLowerEdge value
                // selects.
                return GetExposureClassOutputVariables(useUpperAndLower).VariableWithName("FreeBarSpacingBetweenLongitudinalBars_LowerEdge")!;
            }
        ).ToProperty(this, nameof(FreeBarSpacingBetweenLongitudinalBars_LowerOrSameEdge_Editable));

        // The chain follows the property to the variable's Value, so it fires when the property
        // switches to another variable as well as when that variable's Value changes. The identity
        // selector passes the raw value on.
        this.WhenAnyValue(
            vm => vm.FreeBarSpacingBetweenLongitudinalBars_UpperOrSameEdge_Editable.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Only doubles are written. A null, a bool, text or a Length leaves both the memory
            // and the model unchanged.
            if (value is not double doubleValue)
                return;

            // The number is read in the settings unit. With Millimeter, an entry of 150 becomes
            // 150 mm; with Meter, 0.15 becomes 0.15 m.
            latestManualFreeBarSpacingUpperEdge = Length.From(doubleValue, _settingsService.LengthUnit);

            // Only the upper free bar spacing is passed to UpdateWith on the current concrete
            // material, and the result is handed to RefreshModel.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    freeBarSpacingBetweenLongitudinalBars_UpperEdge: latestManualFreeBarSpacingUpperEdge
                )
            );
        });

        // Same pipeline as the upper one, for the lower-edge free bar spacing variable.
        this.WhenAnyValue(
            vm => vm.FreeBarSpacingBetweenLongitudinalBars_LowerOrSameEdge_Editable.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Non-double values are ignored here in the same way.
            if (value is not double doubleValue)
                return;

            // The lower entry is converted with the same settings unit as the upper one.
            latestManualFreeBarSpacingLowerEdge = Length.From(doubleValue, _settingsService.LengthUnit);

            // Only the lower-edge free bar spacing argument is passed to UpdateWith.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    freeBarSpacingBetweenLongitudinalBars_LowerEdge: latestManualFreeBarSpacingLowerEdge
                )
            );
        });

        // This selects the variable shown for the upper or shared cover input.
        this.ExposureClassOutputVariables_UpperEdge = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // The list is chosen first, then the cover variable within it.
                var exposureclassOutput = GetExposureClassOutputVariables(useUpperAndLower);

                // The baseline edge is read only when this lambda runs. A change to BaselineEdge
                // alone does not re-run it; only a change of UseUpperAndLowerEdge does.
                var baselineEdge = modelService.BeamModel.BaselineEdge.Name;

                // The names "Upper", "Lower" and null select the minimum cover variable. Any other
                // baseline edge name selects the side cover variable instead.
                if (baselineEdge == "Upper" || baselineEdge == "Lower" || baselineEdge is null)
                {
                    // If a manual upper cover was entered, for example 60 mm, the variable is
                    // given that remembered value through With, so the entry reappears after a
                    // layout switch.
                    var output = latestManualMinimumConcreteCover_UpperEdge != default
                        ? exposureclassOutput.VariableWithName("minimumConcreteCover_UpperEdge")!.With(value: latestManualMinimumConcreteCover_UpperEdge)
                        : exposureclassOutput.VariableWithName("minimumConcreteCover_UpperEdge")!;
                    return output;
                }
                else
                {
                    // The side branch restores the shared side memory, not the upper cover memory.
                    var output = latestManualMinimumConcreteCoverSide != default
                        ? exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_UpperEdge")!.With(value: latestManualMinimumConcreteCoverSide)
                        : exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_UpperEdge")!;
                    return output;
                }
            }
        )
        .ToProperty(this, nameof(ExposureClassOutputVariables_UpperEdge));

        // This mirrors the upper selector for the lower-edge cover input, with the same
        // baseline-edge rule and the same one-time read of BaselineEdge.
        this.ExposureClassOutputVariables_LowerEdge = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // The list comes from the current layout flag.
                var exposureclassOutput = GetExposureClassOutputVariables(useUpperAndLower);

                // The name is compared against the same three cases as the upper selector.
                var baselineEdge = modelService.BeamModel.BaselineEdge.Name;
                if (baselineEdge == "Upper" || baselineEdge == "Lower" || baselineEdge is null)
                {
                    // The lower cover memory is restored only when it differs from default.
                    var output = latestManualMinimumConcreteCover_LowerEdge != default
                        ? exposureclassOutput.VariableWithName("minimumConcreteCover_LowerEdge")!.With(value: latestManualMinimumConcreteCover_LowerEdge)
                        : exposureclassOutput.VariableWithName("minimumConcreteCover_LowerEdge")!;
                    return output;
                }
                else
                {
                    // The side memory is shared with the upper selector and the Side property, so
                    // one side entry reappears in all three.
                    var output = latestManualMinimumConcreteCoverSide != default
                        ? exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_LowerEdge")!.With(value: latestManualMinimumConcreteCoverSide)
                        : exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_LowerEdge")!;
                    return output;
                }
            }
        )
        .ToProperty(this, nameof(ExposureClassOutputVariables_LowerEdge));

        // This subscription handles entries in the upper or shared cover variable.
        this.WhenAnyValue(
            vm => vm.ExposureClassOutputVariables_UpperEdge.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Non-double values change nothing.
            if (value is not double doubleValue)
                return;

            // When one set of values covers both edges, one entry sets the minimum cover of both
            // edges at once and both memories receive the same Length.
            latestManualMinimumConcreteCover_UpperEdge = Length.From(doubleValue, _settingsService.LengthUnit);
            // When both edges share one set of values, the lower memory mirrors the upper entry.
            // With separate edges, the lower memory is left to its own subscription.
            if (!UseUpperAndLowerEdge)
                latestManualMinimumConcreteCover_LowerEdge = Length.From(doubleValue, _settingsService.LengthUnit);

            // The upper MinimumCover is always replaced by a record copy made with a with
            // expression. The lower parameters are copied with the new cover only in single-set
            // mode; with separate edges the current lower parameters are passed back as they are.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClassUserdefParams_UpperEdge:
                        ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_UpperEdge with
                        {
                            MinimumCover = latestManualMinimumConcreteCover_UpperEdge
                        },
                    exposureClassUserdefParams_LowerEdge: UseUpperAndLowerEdge
                        ? ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge
                        : ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with
                        {
                            MinimumCover = latestManualMinimumConcreteCover_LowerEdge
                        }
                )
            );
        });

        // This subscription handles entries in the lower-edge cover variable.
        this.WhenAnyValue(
            vm => vm.ExposureClassOutputVariables_LowerEdge.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Non-double values leave the lower cover memory and the model untouched. With one set
            // of values for both edges the upper entry governs, so the lower field is ignored.
            if (value is not double doubleValue || !UseUpperAndLowerEdge)
                return;

            // Reached only in two-edge mode, so the lower memory is set from here only when the
            // edges are separate.
            latestManualMinimumConcreteCover_LowerEdge = Length.From(doubleValue, _settingsService.LengthUnit);

            // Only the lower-edge parameters are passed, with MinimumCover replaced.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClassUserdefParams_LowerEdge:
                        ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with
                        {
                            MinimumCover = latestManualMinimumConcreteCover_LowerEdge
                        }
                )
            );
        });

        // Both lists hold the "minimumConcreteCoverToSide_UpperEdge" name, so the side input
        // resolves in either layout.
        this.ExposureClassOutputVariables_Side = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // The layout flag only decides which instance of the side variable is shown.
                var exposureclassOutput = GetExposureClassOutputVariables(useUpperAndLower);
                // The remembered side cover, if it is not default, is restored into the chosen
                // variable.
                var output = latestManualMinimumConcreteCoverSide != default
                    ? exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_UpperEdge")!.With(value: latestManualMinimumConcreteCoverSide)
                    : exposureclassOutput.VariableWithName("minimumConcreteCoverToSide_UpperEdge")!;
                return output;
            }
        )
        .ToProperty(this, nameof(ExposureClassOutputVariables_Side));

        // This subscription handles entries in the side cover variable.
        this.WhenAnyValue(
            vm => vm.ExposureClassOutputVariables_Side.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Non-double values change nothing.
            if (value is not double doubleValue)
                return;

            // This memory is also read by the upper and lower cover selectors in their side
            // branch.
            latestManualMinimumConcreteCoverSide = Length.From(doubleValue, _settingsService.LengthUnit);

            // The side value is passed as a Length straight to UpdateWith, not through a with copy
            // of the edge parameters.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClassUserdefParams_Side: latestManualMinimumConcreteCoverSide
                )
            );
        });

        // The crack safety input always uses the upper name, so a single field serves both edges
        // in either layout.
        this.ExposureClassOutputVariables_CrackSafety = this.WhenAnyValue(
            vm => vm.UseUpperAndLowerEdge,
            (useUpperAndLower) =>
            {
                // The list is picked by layout, and the same name is looked up in both lists.
                var exposureclassOutput = GetExposureClassOutputVariables(useUpperAndLower);
                // A remembered factor other than 0.0 is put back into the variable.
                var output = latestManualCrackSafety_UpperEdge != default
                    ? exposureclassOutput.VariableWithName("crackSafetyFactor_UpperEdge")!.With(value: latestManualCrackSafety_UpperEdge)
                    : exposureclassOutput.VariableWithName("crackSafetyFactor_UpperEdge")!;
                return output;
            }
        )
        .ToProperty(this, nameof(ExposureClassOutputVariables_CrackSafety));

        // This subscription handles entries in the crack safety variable.
        this.WhenAnyValue(
            vm => vm.ExposureClassOutputVariables_CrackSafety.Value!, // Our Observable
            x => x
        ).Subscribe(value =>
        {
            // Non-double values change nothing.
            if (value is not double doubleValue)
                return;

            // One entry sets both memories, so the upper and lower factors always hold the same
            // value.
            latestManualCrackSafety_UpperEdge = doubleValue;
            latestManualCrackSafety_LowerEdge = doubleValue;

            // Both edge parameter records are copied with the new CrackSafetyFactor and written
            // together in one RefreshModel call.
            ModelService.RefreshModel(
                concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClassUserdefParams_UpperEdge:
                        ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_UpperEdge with
                        {
                            CrackSafetyFactor = latestManualCrackSafety_UpperEdge
                        },
                    exposureClassUserdefParams_LowerEdge:
                        ModelService.BeamModel.ConcreteMaterial.ExposureClassUserdefParams_LowerEdge with
                        {
                            CrackSafetyFactor = latestManualCrackSafety_LowerEdge
                        }
                )
            );
        });

        // This local function may be called from the lambdas above because C# allows a local
        // function to be used before its declaration. The lambdas need both lists to be assigned
        // before they are created, which is why the lists are built before the first WhenAnyValue.
        List<OutputVariable> GetExposureClassOutputVariables(bool useUpperAndLower)
        {
            // True selects the two-edge list, false the shared list. Both lists are built once, so
            // each call returns the same instances.
            return useUpperAndLower ? exposureClassOutputVariables_UpperAndLower : exposureClassOutputVariables_Same;
        }
    }
}
