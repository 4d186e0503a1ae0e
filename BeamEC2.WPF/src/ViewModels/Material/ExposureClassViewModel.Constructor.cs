/*
 * Builds the exposure-class screen's reactive state from the current ModelService and
 * SettingsService. The services are resolved first because every stream below reads them. Rows of
 * OutputVariable are built in two lists: separate upper and lower rows, and combined rows. One
 * list is published as ExposureClassOutputVariables depending on UseDifferentUpperAndLower.
 * Spacing rows, annex headers and visibility flags are derived from BeamModel.ConcreteMaterial.
 * Row setters validate an entry and store it in constructor locals captured by the lambdas, and a
 * subscription forwards each material to OnMaterialChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;
using BeamEC2.Model.Service;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using Splat;
using System.Reactive.Subjects;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Core.Eurocode;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Utilities.Extensions;
using ToastNotifications.Messages;
using BeamEC2.Core.Material.Concrete;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using BeamEC2.Core.Reporting;
using MaterialDesignThemes.Wpf;
using System.Collections.Immutable;
using UnitsNet.Units;
using BeamEC2.Model.Model;
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Material
{
    public partial class ExposureClassViewModel : ViewModelBase
    {
        /// <summary>
        /// Both services are optional so a caller can inject them. When they are null, they are
        /// resolved from the Splat locator, and the null-forgiving operator assumes that
        /// registration exists.
        /// </summary>
        public ExposureClassViewModel(ModelService? modelService = null, SettingsService? settingsService = null) : base(
            "Exposure Class")
        {
            // This must be assigned before the row lists are built, because every length row takes
            // its unit label from _settingsService.LengthUnitString.
            _settingsService =
                settingsService
                ?? Locator.Current.GetService<SettingsService>()!;
            // ModelService must be set before any WhenAnyValue below, because each value, equation
            // and editability stream is built on it.
            ModelService =
                modelService
                ?? Locator.Current.GetService<ModelService>()!;

            // WhenAnyValue emits the current value when subscribed, so OnMaterialChanged runs once
            // at once for the material present at construction. It then runs again for each new
            // ConcreteMaterial assigned to the model.
            ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial)
                .Do(_ => { })
                .Subscribe(
                    concreteMaterial => OnMaterialChanged(concreteMaterial),
                    ex => { });

            // These locals live only inside the constructor and are captured by the setter lambdas
            // below. Each keeps the last manually entered value for its row. A new view model
            // starts again at default(Length), which is zero.
            var latestManualMaximumCrackWidth_UpperEdge = default(Length);
            // This is written by the lower-edge crack width setter in the per-edge list. The
            // combined list's crack width row writes the upper-edge local instead.
            var latestManualMaximumCrackWidth_LowerEdge = default(Length);

            // This is shared by the per-edge upper cover row. Like the other locals, it lives only
            // as long as the closures that capture it.
            var latestManualMinimumConcreteCover_UpperEdge = default(Length);
            // This holds the last manual lower-edge cover. It starts at zero until an entry passes
            // through a setter.
            var latestManualMinimumConcreteCover_LowerEdge = default(Length);

            // The side-cover row in both lists writes this one local, so a side cover entered in
            // either mode lands in the same place.
            var latestManualMinimumConcreteCoverSide = default(Length);

            // The crack safety factors are plain doubles with no unit, which is why their rows use
            // "-" as the unit label.
            var latestManualCrackSafety_UpperEdge = 0.0;
            // This is the lower-edge counterpart of the upper crack safety local. It is set only
            // by the per-edge list's lower row.
            var latestManualCrackSafety_LowerEdge = 0.0;

            // Each row is built from a symbol, a description, a value stream in millimetres, an
            // optional list of equation lines as HTML, a setter, a unit label and an editability
            // stream. All rows in this list are editable only while IsExposureClassEnforced is
            // false, because that flag is negated before it is passed in.
            List<OutputVariable> exposureClassOutputVariables_UpperAndLower = new()
            {
                new OutputVariable(
                    "w" + "max,upper".Sub(),
                    "Maximum acceptable crack width, Upper Edge",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge
                            .MaximumCrackWidth)
                        .Select(o => o?.Millimeters ?? 0.0),
                    (v) =>
                    {
                        // If validation fails, GetValueOrDefault falls back to Length.Zero. A
                        // rejected entry therefore stores zero rather than keeping the previous
                        // manual value.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // The conversion lambda reads the entered number as millimetres, which
                        // matches the millimetre value stream above. For example, an entry of 0.3
                        // is stored as a 0.3 mm Length.
                        latestManualMaximumCrackWidth_UpperEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                   null),

                new OutputVariable(
                    "w" + "max,lower".Sub(),
                    "Maximum acceptable crack width, Lower Edge",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge
                            .MaximumCrackWidth)
                        .Select(o => o?.Millimeters ?? 0.0),
                    (v) =>
                    {
                        // Same validation as the upper-edge row: the number is taken as
                        // millimetres. A missing MaximumCrackWidth on the lower-edge results shows
                        // as 0.0 through the null-conditional select.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // Only the lower-edge local is touched here. A rejected entry leaves
                        // Length.Zero in it.
                        latestManualMaximumCrackWidth_LowerEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "c" + "nom,upper".Sub(),
                    "Nominal Concrete Cover, Upper Edge",
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .UpperEdgeReinforcementLayoutParameters
                                .ActualCover
                                .Result)
                        .Select(o => o.Millimeters),
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .UpperEdgeReinforcementLayoutParameters
                                .ActualCover
                                .LatexEquationLines)
                        .Select(o => o.Select(p => p.ToStringForHtml()).ToList()),
                    (v) =>
                    {
                        // Unlike the crack width rows, this row also passes
                        // ActualCover.LatexEquationLines. ToStringForHtml wraps each line's
                        // NormalLatex in \( and \), so the view can render the derivation inline.
                        // The shown value is ActualCover.Result in millimetres.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // The row displays the upper edge's actual cover result, but an entry is
                        // kept as the manual minimum cover for that edge.
                        latestManualMinimumConcreteCover_UpperEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "c" + "nom,lower".Sub(),
                    "Nominal Concrete Cover, Lower Edge",
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .LowerEdgeReinforcementLayoutParameters
                                .ActualCover
                                .Result)
                        .Select(o => o.Millimeters),
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .LowerEdgeReinforcementLayoutParameters
                                .ActualCover
                                .LatexEquationLines)
                        .Select(o => o.Select(p => p.ToStringForHtml()).ToList()),
                    (v) =>
                    {
                        // The lower-edge cover row mirrors the upper one. It reads
                        // LowerEdgeReinforcementLayoutParameters for both the value and the
                        // equation lines.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // A valid entry, such as 35, is stored as a 35 mm Length. A rejected entry
                        // is stored as Length.Zero.
                        latestManualMinimumConcreteCover_LowerEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "c" + "nom,side".Sub(),
                    "Nominal Concrete Cover, Side",
                    ModelService.WhenAnyValue(x => x
                            .BeamModel
                            .ConcreteMaterial
                            .Side_ActualCover)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // The side row has no equation stream. It shows Side_ActualCover in
                        // millimetres, and the entry is converted the same way as the edge covers.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // This writes the side-cover local shared with the combined list's side
                        // row.
                        latestManualMinimumConcreteCoverSide = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "\\zeta" + "upper".Sub(),
                    "Crack Safety Factor, Upper Edge",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge
                            .CrackSafetyFactor),
                    (v) =>
                    {
                        // The identity conversion keeps the value as a bare double. If validation
                        // fails, GetValueOrDefault yields 0.0.
                        var validated =
                            ModelValidator.ValidateValue(v, o => o);
                        // The value is stored without conversion, so an entry of 1.2 is kept as
                        // 1.2. The displayed CrackSafetyFactor needs no Select because it is
                        // already a plain number.
                        latestManualCrackSafety_UpperEdge = validated.GetValueOrDefault();
                    },
                    Observable.Return("-"),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "\\zeta" + "lower".Sub(),
                    "Crack Safety Factor, Lower Edge",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge
                            .CrackSafetyFactor),
                    (v) =>
                    {
                        // The lower-edge factor uses the same identity validation as the upper
                        // edge.
                        var validated =
                            ModelValidator.ValidateValue(v, o => o);
                        // Only the lower-edge crack safety local changes. The upper-edge value is
                        // left as it was.
                        latestManualCrackSafety_LowerEdge = validated.GetValueOrDefault();
                    },
                    Observable.Return("-"),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),
            };

            // The combined rows are used when upper and lower edges share one set of exposure
            // results. Crack width, nominal cover and crack safety factor are read from the
            // upper-edge parameters, while side cover keeps its own row.
            List<OutputVariable> exposureClassOutputVariables_Same = new()
            {
                new OutputVariable(
                    "w" + "max".Sub(),
                    "Maximum acceptable crack width",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge
                            .MaximumCrackWidth)
                        .Select(o => o?.Millimeters ?? 0),
                    (v) =>
                    {
                        // In the combined list the crack width is read from the upper-edge
                        // results. The null fallback is the integer literal 0, which is promoted
                        // to 0.0.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // This writes the same upper-edge local as the per-edge upper row, so both
                        // modes share the last manual upper crack width.
                        latestManualMaximumCrackWidth_UpperEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "c" + "nom".Sub(),
                    "Nominal Concrete Cover",
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .UpperEdgeReinforcementLayoutParameters
                                .ActualCover
                                .Result)
                        .Select(o => o.Millimeters),
                    ModelService.WhenAnyValue(x =>
                            x
                                .BeamModel
                                .ConcreteMaterial
                                .UpperEdgeReinforcementLayoutParameters
                                .ActualCover
                                .LatexEquationLines)
                        .Select(o => o.Select(p => p.ToStringForHtml()).ToList()),
                    (v) =>
                    {
                        // The combined cover row shows the upper edge's ActualCover result and its
                        // equation lines, exactly like the per-edge upper row.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // As in the other length rows, a rejected entry stores Length.Zero.
                        latestManualMinimumConcreteCover_LowerEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

                new OutputVariable(
                    "c" + "nom,side".Sub(),
                    "Nominal Concrete Cover, Side",
                    ModelService.WhenAnyValue(x => x
                            .BeamModel
                            .ConcreteMaterial
                            .Side_ActualCover)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // This side row is built the same way as the side row in the per-edge
                        // list. Its value, unit label and editability come from the same model and
                        // settings properties.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // Both lists write this one side-cover local.
                        latestManualMinimumConcreteCoverSide = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),
                new OutputVariable(
                    "\\zeta",
                    "Crack Safety Factor",
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge
                            .CrackSafetyFactor),
                    (v) =>
                    {
                        // The combined safety factor row reads
                        // ExposureClassOutputParameters_UpperEdge, so it always shows the
                        // upper-edge factor.
                        var validated =
                            ModelValidator.ValidateValue(v, o => o);
                        // A rejected entry gives 0.0 here. A valid entry replaces the upper-edge
                        // local shared with the per-edge upper row.
                        latestManualCrackSafety_UpperEdge = validated.GetValueOrDefault();
                    },
                    Observable.Return("-"),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsExposureClassEnforced,
                        x => !x),
                    null),

            };

            // The visible list swaps whenever UseDifferentUpperAndLower changes. With it false,
            // the single-value rows read only the upper-edge results, so the lower-edge crack
            // width and crack safety factor are not shown in that mode.
            this
                .WhenAnyValue(x => x.UseDifferentUpperAndLower)
                .Select(v => v
                    ? exposureClassOutputVariables_UpperAndLower
                    : exposureClassOutputVariables_Same)
                .ToPropertyEx(this,
                    x => x.ExposureClassOutputVariables);

            #region Minimum Spacings

            // These locals capture the last manual spacing typed in each row. The setters write
            // only to these locals, never back to the model.
            var latestManualFreeBarSpacingUpperEdge = default(Length);
            // This holds the last manual lower-edge free bar spacing. It starts at zero.
            var latestManualFreeBarSpacingLowerEdge = default(Length);

            // The layer spacing locals follow the same pattern as the bar spacing locals, one per
            // edge.
            var latestManualFreeLayerSpacingUpperEdge = default(Length);
            // This is written only by the lower-edge layer spacing row's setter.
            var latestManualFreeLayerSpacingLowerEdge = default(Length);

            // Each free spacing is derived as the centre-to-centre spacing minus
            // ReinforcementBase.BarDiameter. For example, a 60 mm centre spacing with a 20 mm
            // diameter shows as 40 mm. No lower bound is applied, so a centre spacing below the
            // diameter gives a negative value.
            MinimumSpacingsOutputVariables = new()
            {
                new OutputVariable(
                    "s" + "bar,upper".Sub(),
                    "Required Free Bar Spacing, Upper Edge",
                    ModelService.WhenAnyValue(x =>
                            x.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters
                                .ActualBarCenterSpacing)
                        .Select(o => o - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // The diameter is read directly from ModelService when the spacing emits;
                        // it is not observed. A diameter change on its own does not refresh this
                        // row until ActualBarCenterSpacing emits again. These rows are editable
                        // while IsMinimumSpacingsEnforced is false.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // The entry is taken as millimetres. For example, 40 is stored as a 40 mm
                        // Length, and a rejected entry is stored as Length.Zero.
                        latestManualFreeBarSpacingUpperEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced,
                        x => !x),
                   null),

                new OutputVariable(
                    "s" + "bar,lower".Sub(),
                    "Required Free Bar Spacing, Lower Edge",
                    ModelService.WhenAnyValue(x =>
                            x.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters
                                .ActualBarCenterSpacing)
                        .Select(o => o - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // The lower-edge bar spacing subtracts the lower edge's
                        // ReinforcementDiameter. For example, 75 mm centre spacing with a 25 mm
                        // bar shows 50 mm.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // Only the lower-edge bar spacing local is updated.
                        latestManualFreeBarSpacingLowerEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced,
                        x => !x),
                   null),

                new OutputVariable(
                    "s" + "layer,upper".Sub(),
                    "Required Free Layer Spacing, Upper Edge",
                    ModelService.WhenAnyValue(x =>
                            x.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters
                                .ActualLayerCenterSpacing)
                        .Select(o => o - ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // Layer spacing uses ActualLayerCenterSpacing minus the same diameter. For
                        // example, 45 mm between layer centres with 16 mm bars shows 29 mm.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // A valid entry in millimetres replaces the upper-edge layer spacing
                        // local.
                        latestManualFreeLayerSpacingUpperEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced,
                        x => !x),
                   null),

                new OutputVariable(
                    "s" + "layer,lower".Sub(),
                    "Required Free Layer Spacing, Lower Edge",
                    ModelService.WhenAnyValue(x =>
                            x.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters
                                .ActualLayerCenterSpacing)
                        .Select(o => o - ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                        .Select(o => o.Millimeters),
                    (v) =>
                    {
                        // The lower-edge layer row reads its centre spacing and diameter from
                        // LowerEdgeReinforcementLayoutParameters.
                        var validated =
                            ModelValidator.ValidateValue(v, x => Length.FromMillimeters(x));
                        // This is the last spacing setter. Like the others, it keeps the value
                        // only in its captured local.
                        latestManualFreeLayerSpacingLowerEdge = validated.GetValueOrDefault(Length.Zero);
                    },
                    _settingsService.WhenAnyValue(x => x.LengthUnitString),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.IsMinimumSpacingsEnforced,
                        x => !x),
                   null),
            };

            #endregion

            // The table headers all take NationalAnnex.Title. They refresh whenever the model's
            // national annex or concrete material is replaced.
            ModelService
                .WhenAnyValue(x =>
                    x
                        .BeamModel
                        .ConcreteMaterial
                        .NationalAnnex)
                .Select(o => o.Name)
                .ToPropertyEx(this,
                    x => x.TableD1_Header);

            // Each header selects NationalAnnex.Name, so tables D1, D2 and D3 show the same
            // caption for a given annex.
            ModelService
                .WhenAnyValue(x =>
                    x
                        .BeamModel
                        .ConcreteMaterial
                        .NationalAnnex)
                .Select(o => o.Name)
                .ToPropertyEx(this,
                    x => x.TableD2_Header);
            // The D3 header follows the same annex stream. It changes together with D1 and D2
            // whenever the annex or material is replaced.
            ModelService
                .WhenAnyValue(x =>
                    x
                        .BeamModel
                        .ConcreteMaterial
                        .NationalAnnex)
                .Select(o => o.Name)
                .ToPropertyEx(this,
                    x => x.TableD3_Header);

            // TableD1_Uri receives the same NationalAnnex.Name value as the headers and updates on
            // the same changes.
            ModelService
                .WhenAnyValue(x =>
                    x
                        .BeamModel
                        .ConcreteMaterial
                        .NationalAnnex)
                .Select(o => o.Name)
                .ToPropertyEx(this,
                    x => x.TableD1_Uri);    

            // Visibility flags are re-read only when the ConcreteMaterial reference itself
            // changes. A change to IsPortlandLimestonCementSelected on the same material instance
            // does not trigger an update here.
            ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial)
                .Select(o => o.IsPortlandLimestonCementSelected)
                .ToPropertyEx(this,
                    x => x.IsPCKlinkerVisible);

            // The same rule applies here: this flag is re-evaluated only when a different
            // ConcreteMaterial object is assigned.
            ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial)
                .Select(o => o.IsStructuralClassSelected)
                .ToPropertyEx(this,
                    x => x.IsStructuralClassVisible);

            // IsSwedishNASelected mirrors IsSwedishNationalAnnexSelected from the current
            // material. It updates only when the material reference changes.
            ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial)
                .Select(o => o.IsSwedishNationalAnnexSelected)
                .ToPropertyEx(this,
                    x => x.IsSwedishNASelected);
        }


    }
}
