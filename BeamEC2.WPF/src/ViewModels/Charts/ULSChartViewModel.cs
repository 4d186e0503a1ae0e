/*
 * Turns the beam calculation and design sections held by the model service into the series of two
 * charts, one for shear and one for moment resistance, plus error flags and messages for the view.
 * Calculation results become a per-coordinate ULS envelope: the largest and smallest moment and
 * shear over all ULS combinations, in the units chosen in the settings. Both the envelope and the
 * design sections are published streams, so every series and flag built from one of them shares a
 * single upstream subscription. Those streams are connected only after all series and charts have
 * subscribed, and two visibility flags from the calculation settings then show or hide the
 * reduced-shear and shifted-moment series.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Model.Results;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Helpers;
using ReactiveUI;
using Splat;
using MathNet.Numerics;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.ViewModels.Charts;

/// <summary>
/// Everything is wired up in the constructor, and the subscriptions keep every property current
/// afterwards, so callers only read or bind the properties.
/// </summary>
public class ULSChartViewModel : ViewModelBase
{
  /// <summary>
  /// Each service is optional; a null argument is resolved from the Splat service locator instead.
  /// </summary>
  public ULSChartViewModel
    (
      ModelService modelService = null,
      SettingsService settingsService = null,
      ConcreteDesignService concreteDesignService = null
    ) : base("", null)
  {
    ModelService = modelService ?? Locator.Current.GetService<ModelService>();
    SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>();
    ConcreteDesignService = concreteDesignService ?? Locator.Current.GetService<ConcreteDesignService>();

    // For each result coordinate, the dictionary value is a lazy sequence with one sectional
    // result per ULS combination; the next step reduces it to envelope values, e.g. combinations
    // with Mmax 12.3, 40.1 and -5.0 give MMax 40.1. DefaultIfEmpty hands Max and Min one default
    // element when a coordinate has no combinations, instead of an empty sequence.
    var ulsEnvelopes = ModelService
      .WhenAnyValue(x => x.Calculation)
      .Select(model => model.BeamCalculation.ResultCoordinates.AllCoordinates.ToDictionary(
        xKey => xKey,
        xKey => model.Beam.UlsCombinations.Select(ulsComb => model.BeamCalculation.UltimateModelResults.GetSectionalResult(xKey, ulsComb))))
      .Select(results => results
        .Select(kvp => (
          X: Precision.Round(kvp.Key.X_Rounded.As(SettingsService.LengthUnit), 2),
          MMax: kvp.Value.DefaultIfEmpty().Max(x => x.Mmax.As(SettingsService.MomentUnit).RoundBeforeDisplay()),
          MMin: kvp.Value.DefaultIfEmpty().Min(x => x.Mmin.As(SettingsService.MomentUnit).RoundBeforeDisplay()),
          VMax: kvp.Value.DefaultIfEmpty().Max(x => x.Vmax.As(SettingsService.ForceUnit).RoundBeforeDisplay()),
          VMin: kvp.Value.DefaultIfEmpty().Min(x => x.Vmin.As(SettingsService.ForceUnit).RoundBeforeDisplay())))
        .ToList())
      .LogDebug("Refreshing ULS Charts.")
      .Publish();

    // Published so that the many series and flags below share one subscription to the design
    // sections.
    var designSections = ModelService
      .WhenAnyValue(x => x.DesignSections)
      .LogDebug("Refreshing Resistance Charts.")
      .Publish();

    // A section counts as a shear failure as soon as any one of its three shear results reports no
    // success.
    static bool HasShearError(ConcreteDesignSection ds) =>
      !ds.ShearCalcsULS.VRd.WasSuccessful || !ds.ShearCalcsULS.VRd_c.WasSuccessful || !ds.ShearCalcsULS.VRd_min.WasSuccessful;

    static bool HasMomentError(ConcreteDesignSection ds) =>
      !ds.UpperEdgeCalcs.MRd.WasSuccessful || !ds.LowerEdgeCalcs.MRd.WasSuccessful
      || !ds.MRd_min9211_ue.WasSuccessful || !ds.MRd_min9211_le.WasSuccessful;

    // An empty list of ULS combinations is itself reported as an error, because the envelope then
    // has nothing to reduce.
    ModelService
      .WhenAnyValue(x => x.BeamModel.UlsCombinations)
      .Select(ulsCombs => !ulsCombs.Any())
      .ToPropertyEx(this, x => x.IsULSCombinationsCalculationErrorShown);

    ModelService
      .WhenAnyValue(x => x.Calculation)
      .Select(calculation => calculation.BeamCalculation.IsMomentRedistributed)
      .ToPropertyEx(this, x => x.IsMomentRedistributed);

    // True when at least one design section has a failed shear result.
    designSections
      .Select(sections => sections.Any(HasShearError))
      .ToPropertyEx(this, x => x.IsShearResistanceCalculationErrorShown);

    designSections
      .Select(sections => sections.Any(HasShearError))
      .ToPropertyEx(this, x => x.IsShearResistanceCalculationErrorShown);

    // Reports only the first failing section, and only its first failed result in the order VRd,
    // VRd_c, VRd_min. The throw branch cannot be reached because the chosen section already
    // satisfies HasShearError. A section at 1234.567 mm gives "Section at x=1234.57 mm: " followed
    // by the message; with no failing section the text is empty.
    designSections
      .Select(sections =>
      {
        var section = sections.FirstOrDefault(HasShearError);
        if (section == null)
          return "";

        var errorMessage = !section.ShearCalcsULS.VRd.WasSuccessful ? section.ShearCalcsULS.VRd.ErrorMessage
          : !section.ShearCalcsULS.VRd_c.WasSuccessful ? section.ShearCalcsULS.VRd_c.ErrorMessage
          : !section.ShearCalcsULS.VRd_min.WasSuccessful ? section.ShearCalcsULS.VRd_min.ErrorMessage
          : throw new Exception();

        return $"Section at x={Precision.Round(section.XKey.X_Rounded.Millimeters, 2)} mm: {errorMessage}";
      })
      .ToPropertyEx(this, x => x.ShearResistanceCalculationError);

    designSections
      .Select(sections => sections.Any(HasMomentError))
      .ToPropertyEx(this, x => x.IsMomentResistanceCalculationErrorShown);

    designSections
      .Select(sections =>
      {
        var section = sections.FirstOrDefault(HasMomentError);
        if (section == null)
          return "";

        var errorMessage = !section.UpperEdgeCalcs.MRd.WasSuccessful ? section.UpperEdgeCalcs.MRd.ErrorMessage
          : !section.LowerEdgeCalcs.MRd.WasSuccessful ? section.LowerEdgeCalcs.MRd.ErrorMessage
          : !section.MRd_min9211_ue.WasSuccessful ? section.MRd_min9211_ue.ErrorMessage
          : !section.MRd_min9211_le.WasSuccessful ? section.MRd_min9211_le.ErrorMessage
          : throw new Exception();

        return $"Section at x={Precision.Round(section.XKey.X_Rounded.Millimeters, 2)} mm: {errorMessage}";
      })
      .ToPropertyEx(this, x => x.MomentResistanceCalculationError);

    // One value per design section: the current shear resistance VRd in the settings' force unit.
    SeriesCurrentShearResistance = SeriesViewModel.CreateMirrored(
      new SeriesInput("Current Shear Resistance", "#2196F3", true, true, null, 0.15, 10),
      designSections,
      ds => ds.ShearCalcsULS.VRd.Result.As(SettingsService.ForceUnit).RoundBeforeDisplay(),
      default(DataPointLabel?));

    // Upper branch plots the largest shear over all combinations and lower branch the smallest,
    // with points labelled by the force unit string.
    SeriesShearForceULS = SeriesViewModel.CreateMirrored(
      new SeriesInput("ULS: Shear Force", "#F44336", true, true, null, 0.15, 10),
      ulsEnvelopes,
      tpl => new DataPoint(tpl.X, tpl.VMax),
      tpl => new DataPoint(tpl.X, tpl.VMin),
      (DataPointLabel)SettingsService.ForceUnitString,
      2);

    // Reduced shear values come from the design sections rather than the envelope; their
    // visibility is driven by the shear-reduction settings further down.
    Series_ShearForceULS_Red = SeriesViewModel.CreateMirrored(
      new SeriesInput("ULS: Reduced Shear Force", "#F77336", true, true, (7f, 3f, 7f, 3f), 0.15, 10),
      designSections,
      ds => ds.VmaxULS_Red.As(SettingsService.ForceUnit),
      ds => ds.VminULS_Red.As(SettingsService.ForceUnit),
      null,
      2);

    Series_VRd_c = SeriesViewModel.CreateMirrored(
      new SeriesInput("Concrete Base Strength", "#9400D3", false, false, (7f, 3f, 1f, 3f), 0.15, 10),
      designSections,
      ds => ds.ShearCalcsULS.VRd_c.Result.As(SettingsService.ForceUnit).RoundBeforeDisplay(),
      default(DataPointLabel?));

    Series_VRd_max = SeriesViewModel.CreateMirrored(
      new SeriesInput("Maximum Shear Resistance", "#D9027D", false, false, (7f, 3f, 1f, 3f), 0.15, 10),
      designSections,
      ds => ds.ShearCalcsULS.VRd_max.Result.As(SettingsService.ForceUnit).RoundBeforeDisplay(),
      default(DataPointLabel?));

    Series_VRd_min = SeriesViewModel.CreateMirrored(
      new SeriesInput("Minimum Shear Reinforcement", "#006400", false, false, (7f, 3f, 1f, 3f), 0.15, 10),
      designSections,
      ds => ds.ShearCalcsULS.VRd_min.Result.As(SettingsService.ForceUnit).RoundBeforeDisplay(),
      default(DataPointLabel?));

    // The lower-edge resistance gives the positive branch and the negated upper-edge resistance
    // the negative branch, so the two edges plot on opposite sides of the axis.
    SeriesMomentResistance = SeriesViewModel.CreateMirrored(
      new SeriesInput("Moment Resistance Upper Edge", "#2196F3", true, true, null, 0.15, 10),
      designSections,
      ds => ds.LowerEdgeCalcs.MRd.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      ds => -ds.UpperEdgeCalcs.MRd.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      null,
      2);

    // Moment envelope from all ULS combinations, labelled with the moment unit string.
    SeriesMomentULS = SeriesViewModel.CreateMirrored(
      new SeriesInput("ULS: Moment", "#F44336", true, true, null, 0.15, 10),
      ulsEnvelopes,
      tpl => new DataPoint(tpl.X, tpl.MMax),
      tpl => new DataPoint(tpl.X, tpl.MMin),
      new DataPointLabel(SettingsService.MomentUnitString, true),
      2);

    // Shifted moments come from the design sections; the series is shown only while the beam has
    // shortened bars.
    SeriesMomentULS_Shifted = SeriesViewModel.CreateMirrored(
      new SeriesInput("ULS: Moment (Shifted w. respect to Shear Force)", "#F77336", true, true, (7f, 3f, 7f, 3f), 0.15, 10),
      designSections,
      ds => ds.MmaxULS.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      ds => ds.MminULS.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      null,
      2);

    // Minimum-reinforcement resistances are mirrored the same way as the main moment resistance:
    // lower edge positive, upper edge negated.
    SeriesMinimumReinforcement9211 = SeriesViewModel.CreateMirrored(
      new SeriesInput("Minimum Reinforcement (9.2.1.1) Lower Edge", "#006400", false, false, (7f, 3f, 1f, 3f), 0.15, 10),
      designSections,
      ds => ds.MRd_min9211_le.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      ds => -ds.MRd_min9211_ue.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      null,
      2);

    SeriesMinimumReinforcement732 = SeriesViewModel.CreateMirrored(
      new SeriesInput("Minimum Reinforcement (7.3.2) Upper Edge", "#9400D3", false, false, (7f, 3f, 1f, 3f), 0.15, 10),
      designSections,
      ds => ds.MRd_min732_le.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      ds => -ds.MRd_min732_ue.Result.As(SettingsService.MomentUnit).RoundBeforeDisplay(),
      null,
      2);

    // The array order here fixes which series each chart holds; a new series must be added to one
    // of these arrays to appear.
    ShearResistanceChart = new ChartViewModel(
      new AxisInput("", false, null, false),
      new AxisInput("Shear Resistance [kN]", true, null, false),
      new[] { SeriesCurrentShearResistance, SeriesShearForceULS, Series_ShearForceULS_Red, Series_VRd_c, Series_VRd_max, Series_VRd_min });

    MomentResistanceChart = new ChartViewModel(
      new AxisInput("", false, null, false),
      new AxisInput("Moment Resistance [kNm]", true, null, true),
      new[] { SeriesMomentResistance, SeriesMomentULS, SeriesMomentULS_Shifted, SeriesMinimumReinforcement9211, SeriesMinimumReinforcement732 });

    // Connecting only now lets every subscriber above receive the first values; connecting before
    // the series subscribed would let those values pass while nobody was listening.
    designSections.Connect();
    ulsEnvelopes.Connect();

    // The reduced shear series is visible when any of the three reduction options is set; Do
    // updates the series on every change, so toggling a setting shows or hides it at once.
    ModelService
      .WhenAnyValue(
        x => x.BeamModel.CalculationSettings.IsShearReduction6218Requested,
        x => x.BeamModel.CalculationSettings.IsShearReduction6226Enabled,
        x => x.BeamModel.CalculationSettings.IsShearReduction6235Enabled,
        (x1, x2, x3) => x1 || x2 || x3)
      .Do(isEnabled => Series_ShearForceULS_Red.IsVisible = isEnabled)
      .ToPropertyEx(this, x => x.IsReducedShearForceULSEnabled);

    // Visibility of the shifted moment series follows whether the beam has shortened bars, updated
    // on every change.
    ModelService
      .WhenAnyValue(x => x.BeamModel.HasShortenedBars)
      .Do(hasShortenedBars => SeriesMomentULS_Shifted.IsVisible = hasShortenedBars)
      .ToPropertyEx(this, x => x.IsShiftedMomentVisible);
  }

  public ModelService ModelService { get; }

  public SettingsService SettingsService { get; }
  public ConcreteDesignService ConcreteDesignService { get; }

  /// <summary>
  /// Values of the ObservableAsProperty members come from the ToPropertyEx subscriptions in the
  /// constructor and cannot be set directly.
  /// </summary>
  [ObservableAsProperty] public bool IsShearResistanceCalculationErrorShown { get; }

  [ObservableAsProperty] public bool IsMomentResistanceCalculationErrorShown { get; }

  [ObservableAsProperty] public bool IsULSCombinationsCalculationErrorShown { get; }

  /// <summary>
  /// Both messages are empty strings when no design section fails the matching check.
  /// </summary>
  [ObservableAsProperty]                 public string ShearResistanceCalculationError  { get; }
  [ObservableAsProperty]                 public string MomentResistanceCalculationError { get; }
  public ChartViewModel ShearResistanceChart  { get; }
  public ChartViewModel MomentResistanceChart { get; }

  /// <summary>
  /// Both resistance charts start visible.
  /// </summary>
  [Reactive] public bool IsShearResistanceVisible  { get; set; } = true;
  [Reactive] public bool IsMomentResistanceVisible { get; set; } = true;

  public SeriesViewModel SeriesShearForceULS         { get; }
  public SeriesViewModel Series_ShearForceULS_Red    { get; }
  public SeriesViewModel Series_VRd_c                { get; }
  public SeriesViewModel Series_VRd_max              { get; }
  public SeriesViewModel SeriesCurrentShearResistance { get; }

  public SeriesViewModel Series_VRd_min { get; }

  public SeriesViewModel SeriesMomentULS         { get; }
  public SeriesViewModel SeriesMomentULS_Shifted { get; }

  public SeriesViewModel SeriesMomentResistance { get; }

  public SeriesViewModel SeriesMinimumReinforcement9211 { get; }

  public SeriesViewModel SeriesMinimumReinforcement732 { get; }

  /// <summary>
  /// Mirrors the visibility given to the reduced shear series, so the view can bind to it.
  /// </summary>
  [ObservableAsProperty] public bool IsReducedShearForceULSEnabled { get; }

  [ObservableAsProperty] public bool IsShiftedMomentVisible { get; }

  /// <summary>
  /// Taken straight from the beam calculation each time the calculation object changes.
  /// </summary>
  [ObservableAsProperty] public bool IsMomentRedistributed { get; }

}
