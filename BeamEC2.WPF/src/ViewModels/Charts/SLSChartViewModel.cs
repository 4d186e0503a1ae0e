/*
 * Builds a crack-width chart from the model's design sections. Upper-edge widths are plotted as
 * positive values, lower-edge widths as negative values, and one dashed series holds the allowed
 * maximum for both edges. All three series share one replayed stream of design sections, so a new
 * section list refreshes every series, and a late subscriber receives the latest list. The maximum
 * series is also rebuilt when either edge's exposure-class limit changes. ErrorMessage is derived
 * separately from the beam, the design sections and the code-check sections.
 */
using BeamEC2.Model;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Helpers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Charts
{
    /// <summary>
    /// Drives the serviceability crack-width chart, with upper-edge widths above the axis,
    /// lower-edge widths below it, and the allowed maximum for each edge.
    /// </summary>
    public class SLSChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Every argument is optional, and any null falls back to the locator. The services are
        /// assigned before the streams are built because the streams read them.
        /// </summary>
        public SLSChartViewModel(ConcreteDesignService? concreteDesignService = null, SettingsService? settingsService = null, ModelService? modelService = null, EurocodeCodeChecker? eurocodeCodeChecker = null)
        {
            IsCrackWidthVisible = true;
            IsMaximumCrackWidthVisible = true;

            // The injected services are used when given, otherwise they come from the Splat
            // locator; the null-forgiving operator assumes each one is registered.
            ModelService = modelService ?? Splat.Locator.Current.GetService<ModelService>()!;
            ConcreteDesignService = concreteDesignService ?? Splat.Locator.Current.GetService<ConcreteDesignService>()!;
            SettingsService = settingsService ?? Splat.Locator.Current.GetService<SettingsService>()!;
            EurocodeCodeChecker = eurocodeCodeChecker ?? Splat.Locator.Current.GetService<EurocodeCodeChecker>()!;

            // capture design sections
            var designSections = this.WhenAnyValue(x => x.ModelService.DesignSections).LogDebug("Refreshing SLS Charts.").Replay(1).RefCount();

            // A width equal to double.MaxValue is drawn at 5.0 mm, which keeps the axis finite.
            // For example, a wk of 0.21 mm plots at 0.21, while a MaxValue plots at 5.0 and is
            // labelled "5.00 mm".
            SeriesCrackWidthUpperEdge = SeriesViewModel.FromDesignSection(
                new(Name: "Crack Width Upper Edge", "#F44336", true, true, StrokeDashArray: null, 0.15, 10), 
                designSections,
                ds => ds.UpperEdgeCalcs.wk.Result.Millimeters == double.MaxValue ? 5.0 : ds.UpperEdgeCalcs.wk.Result.Millimeters,
                new DataPointLabel(true, pt => $"{pt.Y:0.00} mm"));

            // The width is negated so that it plots below the axis, and the label negates it back.
            // A wk of 0.18 mm becomes -0.18 and reads "0.18 mm". A MaxValue becomes -5.0.
            SeriesCrackWidthLowerEdge = SeriesViewModel.FromDesignSection(
                new(Name: "Crack Width Lower Edge", "#F44336", true, true, StrokeDashArray: null, 0.15, 10),
                designSections,
                ds => ds.LowerEdgeCalcs.wk.Result.Millimeters == double.MaxValue ? -5.0 : -ds.LowerEdgeCalcs.wk.Result.Millimeters,
                new DataPointLabel(false, pt => $"{-pt.Y:0.00} mm"));

            // The list holds the lower-edge limit at every section x, then one null entry, then
            // the upper-edge limit at every x, so n sections give 2n+1 entries. A missing limit
            // plots at 0, and a lower limit of 0.3 mm plots at -0.3. X is converted to the current
            // length unit each time the list is rebuilt, while widths stay in millimetres.
            SeriesMaximumCrackWidth = new(
                new(Name: "Maximum Crack Width", "#8A2BE2", false, true, StrokeDashArray: (5, 2, 5, 2), 0.15, 10),

                designSections.CombineLatest(
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth),
                    ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth),
                    (designSections, w_max_ue, w_max_le) => designSections
                    .Select(ds => new DataPoint(ds.XKey.X.As(SettingsService.LengthUnit), -w_max_le?.Millimeters ?? 0))
                    .Append(null!)
                    .Concat(designSections.Select(ds => new DataPoint(ds.XKey.X.As(SettingsService.LengthUnit), w_max_ue?.Millimeters ?? 0)))
                    .ToList()),
                null,
                2);

            // The Y axis shows absolute values because lower-edge widths are stored as negatives.
            CrackWidthChart = new ChartViewModel(new AxisInput(""), new AxisInput("Crack Width [mm]", true, Labeler: value => Math.Abs(value).ToString("0.00")), SeriesCrackWidthUpperEdge, SeriesCrackWidthLowerEdge, SeriesMaximumCrackWidth);

            this.WhenAnyValue(x => x.ModelService.BeamModel, x => x.ModelService.DesignSections, x => x.EurocodeCodeChecker.EurocodeDesignSections, (beam, designSections, sections) =>
            {
                // Only the first failing section is reported; the crack-width check is tested
                // before the missing-combination check, so a section error hides the combination
                // warning.
                var sectionWithError = sections?.FirstOrDefault(ds => !ds.UtilizationRatio_CrackWidth.WasSuccessful);
                if (sectionWithError != null)
                    return $"Section at x={sectionWithError.DesignSection.XKey.X.Millimeters} mm: {sectionWithError.UtilizationRatio_CrackWidth.ErrorMessage}";

                // This line is reached only when no section failed. It reads beam directly, with
                // no null check.
                if (!beam.SlsCombinationsCrackWidth.Any())
                    return "No SLS combinations are selected. Add the Quasi-Permanent (6.16) combination or flag an existing combination for crack-width input.";

                // An empty string means there is nothing to report.
                return "";
            })
            .ToPropertyEx(this, x => x.ErrorMessage);
        }

        public ConcreteDesignService ConcreteDesignService { get; }
        public ModelService ModelService { get; }
        public SettingsService SettingsService { get; }
        public EurocodeCodeChecker EurocodeCodeChecker { get; }
        public ChartViewModel CrackWidthChart { get; }
        public SeriesViewModel SeriesCrackWidthUpperEdge { get; }
        public SeriesViewModel SeriesCrackWidthLowerEdge { get; }
        public SeriesViewModel SeriesMaximumCrackWidth { get; }
        /// <summary>
        /// The value is filled by the ToPropertyEx subscription in the constructor.
        /// </summary>
        [ObservableAsProperty] public string ErrorMessage { get; }

        /// <summary>
        /// Prints Y to two decimals followed by the unit string from the settings.
        /// </summary>
        private string FormatLabel(DataPoint pt) => $"{pt.Y:0.00} {SettingsService.LengthUnitString}";

        /// <summary>
        /// Negates Y before printing, so a stored lower-edge value of -0.18 reads "0.18".
        /// </summary>
        private string FormatLabelInverted(DataPoint pt) => $"{-pt.Y:0.00} {SettingsService.LengthUnitString}";

        [Reactive] public bool IsCrackWidthVisible { get; set; }
        [Reactive] public bool IsMaximumCrackWidthVisible { get; set; }

        /// <summary>
        /// Builds the same 2n+1 layout as the constructor's maximum series, but converts the limits
        /// to the current length unit instead of millimetres.
        /// </summary>
        private List<DataPoint> CalculateSeriesMaximumCrackWidth(IReadOnlyList<Model.CodeCheck.ConcreteDesignSection> designSections, Length? w_max_ue, Length? w_max_le) => designSections
            .Select(ds => new DataPoint(ds.XKey.X.As(SettingsService.LengthUnit), -w_max_le?.As(SettingsService.LengthUnit) ?? 0))
            .Append(null!)
            .Concat(designSections.Select(ds => new DataPoint(ds.XKey.X.As(SettingsService.LengthUnit), w_max_ue?.As(SettingsService.LengthUnit) ?? 0)))
            .ToList();
    }
}
