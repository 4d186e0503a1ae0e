/*
 * Edits a T-shaped cross section and keeps it in step with the model. Each validated edit is sent
 * to ModelService.UpdateCrossSection as a new TSection made by UpdateWith. When the model's
 * section or beam changes, UpdateViewFromCrossSection copies the values back into the fields and
 * rebuilds the drawing data. Other pipelines expose the effective flange width as LaTeX lines and
 * build a Skia sketch from the beam's spans and the current length unit. Data goes in a loop, from
 * setter to model service to InputCrossSection and back into the fields, so that method writes the
 * fields directly rather than through the setters.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Model;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.Controls.Skia;
using DynamicData;
using FluentValidation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

/// <summary>
/// Holds the drawing data built by UpdateViewFromCrossSection. EffectiveFlangeWidth is set only
/// when the effective width is narrower than the real flange.
/// </summary>
public readonly struct CSDrawingInfo(
    string svgPath,
    List<CSAnnotation> annotations,
    Length? effectiveFlangeWidth = null)
{
    public string SvgPath { get; } = svgPath;
    public IReadOnlyCollection<CSAnnotation> Annotations { get; } = annotations;
    public Length? EffectiveFlangeWidth { get; } = effectiveFlangeWidth;
}

/// <summary>
/// Each of the four dimensions must be strictly positive, so a zero or negative length fails.
/// </summary>
public class TSectionValidator : AbstractValidator<TSectionViewModel>
{
    public TSectionValidator()
    {
        RuleFor(x => x.WebWidth).GreaterThan(Length.Zero).WithMessage("Width must be greater than 0.");
        RuleFor(x => x.Height).GreaterThan(Length.Zero).WithMessage("Height must be greater than 0.");
        RuleFor(x => x.FlangeThickness).GreaterThan(Length.Zero)
            .WithMessage("Flange Thickness must be greater than 0.");
        RuleFor(x => x.FlangeWidth).GreaterThan(Length.Zero).WithMessage("Flange Width must be greater than 0.");
    }
}

public class TSectionViewModel
    : ValidatableViewModelBase, ICrossSectionViewModel<TSection>
{
    private readonly ModelService _modelService;
    /// <summary>
    /// Starts as TSection.Default and then follows the model's input cross section.
    /// </summary>
    private readonly ObservableAsPropertyHelper<TSection> _crossSection;

    /// <summary>
    /// These fields hold what the view shows, which can be an invalid value that never reached the
    /// model.
    /// </summary>
    private Length _webWidth;
    private Length _height;
    private Length _flangeThickness;
    private Length _flangeWidth;
    /// <summary>
    /// Falls back to the full flange width when the beam reports no effective width.
    /// </summary>
    private Length _effectiveFlangeWidth;
    private bool _limitFlangeToEffectiveWidth;
    private bool _excludeFlangeFromSelfWeight;
    private readonly SettingsService _settingsService;

    /// <summary>
    /// Services not passed in are taken from Splat's Locator. The pipelines below also fire when
    /// BeamModel itself is replaced, so the fields, LaTeX and sketch follow a newly loaded beam.
    /// </summary>
    public TSectionViewModel(
        ModelService? modelService = null,
        SettingsService? settingsService = null
    ) : base(new TSectionValidator())
    {
        _modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        _settingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        // The exact type check skips any other section type, and any subclass, so CrossSection
        // keeps its last T-section value.
        _crossSection = this
            .WhenAnyValue(x => x._modelService.BeamModel.InputCrossSection)
            .Where(x => x.GetType() == typeof(TSection))
            .Select(x => (TSection)x)
            .ToProperty(this, nameof(CrossSection), TSection.Default);

        // If the cross section changes, update the view model properties
        this.WhenAnyValue(x => x.CrossSection,
                x => x._modelService.BeamModel,
                (cs, _) => cs)
            .Where(x => x != null)
            .Do(UpdateViewFromCrossSection)
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Wire up reactive LaTeX and sketch updates to the current beam instance
        this
            .WhenAnyValue(x => x._modelService.BeamModel)
            .Select(beam => beam.EffectiveFlangeWidth?.LatexEquationLines.Select(l => l.NormalLatex).ToList() ??
                            new List<string>())
            .ToPropertyEx(this, x => x.EffectiveFlangeLatex);

        // Rebuild the sketch when the beam or the length unit changes
        this
            .WhenAnyValue(
                x => x._modelService.BeamModel,
                x => x._settingsService.LengthUnit)
            .Select(t => new EffectiveFlangeSkiaDrawing(t.Item1.Spans.ToList(), t.Item1.EffectiveFlangeRegion, t.Item2))
            .ToPropertyEx(this, x => x.Sketch);
    }

    /// <summary>
    /// This is an empty list when the beam has no effective flange width result.
    /// </summary>
    [ObservableAsProperty] public List<string> EffectiveFlangeLatex { get; }

    [ObservableAsProperty] public EffectiveFlangeSkiaDrawing? Sketch { get; }

    public bool LimitFlangeToEffectiveWidth
    {
        get => _limitFlangeToEffectiveWidth;
        set
        {
            // This guard stops an unchanged value from sending a new section through the
            // model-service loop.
            if (value == _limitFlangeToEffectiveWidth) return;
            _limitFlangeToEffectiveWidth = value;
            _modelService.UpdateCrossSection(
                CrossSection.UpdateWith(limitFlangeToEffectiveWidth: value)
            );
        }
    }

    public bool ExcludeFlangeFromSelfWeight
    {
        get => _excludeFlangeFromSelfWeight;
        set
        {
            if (value == _excludeFlangeFromSelfWeight) return;
            _excludeFlangeFromSelfWeight = value;
            _modelService.UpdateCrossSection(
                CrossSection.UpdateWith(excludeFlangeFromSelfWeight: value)
            );
        }
    }

    public TSection CrossSection => _crossSection.Value;

    public Length EffectiveFlangeWidth => _effectiveFlangeWidth;

    /// <summary>
    /// This is only assigned in UpdateViewFromCrossSection.
    /// </summary>
    public CSDrawingInfo DrawingInfo { get; private set; }

    public Length WebWidth
    {
        get => _webWidth;
        set
        {
            // The field is stored before validation so the rule checks the new value. If the value
            // is invalid, the view keeps it while the model keeps the last valid section. There is
            // no equality guard, so every valid assignment updates the model.
            _webWidth = value;
            if (RaiseValidation(nameof(WebWidth)).IsValid)
                _modelService.UpdateCrossSection(
                    CrossSection.UpdateWith(webWidth: value)
                );
        }
    }

    public Length Height
    {
        get => _height;
        set
        {
            _height = value;
            if (RaiseValidation(nameof(Height)).IsValid)
                _modelService.UpdateCrossSection(
                    CrossSection.UpdateWith(height: value)
                );
        }
    }

    public Length FlangeThickness
    {
        get => _flangeThickness;
        set
        {
            _flangeThickness = value;
            if (RaiseValidation(nameof(FlangeThickness)).IsValid)
                _modelService.UpdateCrossSection(
                    CrossSection.UpdateWith(flangeThickness: value)
                );
        }
    }

    public Length FlangeWidth
    {
        get => _flangeWidth;
        set
        {
            _flangeWidth = value;
            if (RaiseValidation(nameof(FlangeWidth)).IsValid)
                _modelService.UpdateCrossSection(
                    CrossSection.UpdateWith(flangeWidth: value)
                );
        }
    }

    private void UpdateViewFromCrossSection(TSection crossSection)
    {
        _webWidth = crossSection.WebWidth;
        _height = crossSection.Height;
        _flangeThickness = crossSection.FlangeThickness;
        _flangeWidth = crossSection.FlangeWidth;
        _limitFlangeToEffectiveWidth = crossSection.LimitFlangeToEffectiveWidth;
        _excludeFlangeFromSelfWeight = crossSection.ExcludeFlangeFromSelfWeight;

        // For example, a result of 1234.56 mm rounds to 1234.6 mm before it is compared and shown.
        var beamFlangeWidth = _modelService.BeamModel.EffectiveFlangeWidth?.Result.Millimeters;
        // Halving the overhang puts the web in the middle of the flange.
        const float r = 0.5f;
        beamFlangeWidth = beamFlangeWidth.HasValue ? Math.Round(beamFlangeWidth.Value, 1) : null;
        var effectiveFlangeWidth = beamFlangeWidth.HasValue
            ? Length.FromMillimeters(beamFlangeWidth.Value)
            : (Length?)null;
        // An effective width equal to or wider than the flange is not treated as a reduction.
        var hasEffectiveFlange = effectiveFlangeWidth.HasValue &&
                                 effectiveFlangeWidth.Value < crossSection.FlangeWidth;
        _effectiveFlangeWidth = effectiveFlangeWidth ?? crossSection.FlangeWidth;
        var flangeWidth = (float)crossSection.FlangeWidth.Millimeters;
        var flangeThickness = (float)crossSection.FlangeThickness.Millimeters;
        var webWidth = (float)crossSection.WebWidth.Millimeters;
        var height = (float)crossSection.Height.Millimeters;
        // For example, a 1000 mm flange over a 300 mm web gives a 350 mm overhang on each side.
        var offset = r * (flangeWidth - webWidth);
        var heightLess = height - flangeThickness;
        // The path starts at the top-left corner and goes clockwise. With a flange 1000 wide and
        // 150 thick, a web 300 wide and a height of 600, the steps are h 1000, v 150, h -350, v
        // 450, h -300, v -450, h -350, which returns x to 0 before Z. Invariant formatting keeps a
        // dot as the decimal mark.
        var svgPath = FormattableString.Invariant($"M 0,0 h {flangeWidth} v {flangeThickness} h {-offset} v {heightLess} h {-webWidth} v {-heightLess} h {-offset} Z");

        // The web-width dimension runs along the bottom edge at y = height, from offset + webWidth
        // to offset. The flange-width dimension gets 1 instead of 0 as its third segment argument
        // when an effective width is also drawn.
        var annotations = new List<CSAnnotation>
        {
            new(new(new(0, height), new(0, 0), 0), nameof(CrossSection.Height), height,
                false),
            new(new(new(0, 0), new(flangeWidth, 0), hasEffectiveFlange ? 1 : 0), nameof(CrossSection.FlangeWidth),
                flangeWidth, false),
            new(new(new(flangeWidth, 0), new(flangeWidth, flangeThickness), 0), nameof(CrossSection.FlangeThickness),
                flangeThickness, false),
            new(new(new(offset + webWidth, height), new(offset, height), 0), nameof(CrossSection.WebWidth),
                webWidth, false),
        };

        if (hasEffectiveFlange)
        {
            // For a 1000 mm flange with an 800 mm effective width, the offset is 100, so this
            // dimension spans 100 to 900, centered on the flange. It is the only annotation
            // created with true as its last argument.
            var effectiveOffset = r * (flangeWidth - (float)effectiveFlangeWidth!.Value.Millimeters);
            annotations.Add(new(
                new(new(effectiveOffset, 0), new(flangeWidth - effectiveOffset, 0), 0),
                nameof(EffectiveFlangeWidth), (float)effectiveFlangeWidth.Value.Millimeters, true));
        }

        // Passing null when there is no reduction lets a consumer check this single value.
        DrawingInfo = new(svgPath, annotations, hasEffectiveFlange ? effectiveFlangeWidth : null);

        // Reactive UI property changed notifications
        this.RaisePropertyChanged(nameof(WebWidth));
        // The fields above were written directly, skipping the setters and their model updates, so
        // the view would not refresh without these notifications.
        this.RaisePropertyChanged(nameof(FlangeThickness));
        this.RaisePropertyChanged(nameof(FlangeWidth));
        this.RaisePropertyChanged(nameof(EffectiveFlangeWidth));
        this.RaisePropertyChanged(nameof(Height));
        this.RaisePropertyChanged(nameof(DrawingInfo));
        this.RaisePropertyChanged(nameof(LimitFlangeToEffectiveWidth));
        this.RaisePropertyChanged(nameof(ExcludeFlangeFromSelfWeight));
    }
}
