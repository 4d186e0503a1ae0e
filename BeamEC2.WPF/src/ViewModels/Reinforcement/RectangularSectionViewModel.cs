/*
 * Edits a rectangular section's width and height and builds its drawing. Model sections of exactly
 * this type flow into CrossSection, and each new value refreshes the backing fields, the outline
 * path and two dimension annotations before raising change notifications. Edits flow the other
 * way: a setter stores the value, validates it, and only on success sends an updated section to
 * the model service.
 */
using System.Numerics;
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Model.Service;
using FluentValidation;
using ReactiveUI;
using Serilog;
using UnitsNet;
using BeamEC2.WPF.Extensions;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class RectangularSectionValidator : AbstractValidator<RectangularSectionViewModel>
{
    public RectangularSectionValidator()
    {
        // Both dimensions must be strictly positive, so zero or negative lengths fail.
        RuleFor(x => x.WebWidth).GreaterThan(Length.Zero)
            .WithMessage("Width must be greater than 0.");
        RuleFor(x => x.Height).GreaterThan(Length.Zero)
            .WithMessage("Height must be greater than 0.");
    }
}

public class RectangularSectionViewModel : ValidatableViewModelBase, ICrossSectionViewModel<RectangularSection>
{
    private readonly ModelService _modelService;

    private readonly ObservableAsPropertyHelper<RectangularSection?> _crossSection;
    private Length _webWidth;
    private Length _height;

    public RectangularSectionViewModel(ModelService? modelService = null) : base(new RectangularSectionValidator(), "")
    {
        _modelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();

        // Starts at RectangularSection.Default until the model holds a rectangular section. Other
        // section types are filtered out, so the last rectangular section stays in place.
        _crossSection = _modelService.WhenAnyValue(x => x.BeamModel.CrossSection).
            Where(x => x.GetType() == typeof(RectangularSection)).
            Select(x => (RectangularSection)x).ToProperty(this, nameof(CrossSection), RectangularSection.Default);

        this.WhenAnyValue(x => x.CrossSection).Where(x => x is not null).
        Do(crossSection =>
        {
            var concreteMaterial = _modelService.BeamModel.ConcreteMaterial;
            // Fields are written directly rather than through the setters, so reading the model
            // does not trigger a new UpdateCrossSection.
            _webWidth = crossSection.WebWidth;
            _height = crossSection.Height;

            var width = (float)_webWidth.Millimeters;
            var height = (float)_height.Millimeters;
            // Invariant formatting keeps a dot as the decimal separator, so the comma between
            // coordinates stays unambiguous. A width of 300 and a height of 500 give "M 0,0 h 300
            // v 500 h -300 Z".
            var path = FormattableString.Invariant($"M 0,0 h {width} v {height} h {-width} Z");
            // Lengths are in millimetres. The height line runs from (0,height) down to the origin,
            // and the width line runs along the bottom edge.
            var annotations = new List<CSAnnotation>
            {
                new(
                    new AnnotationLine(new CSPoint(0, height), new CSPoint(0, 0), level: 0),
                    "Height",
                    height),
                new(
                    new AnnotationLine(new CSPoint(0, 0), new CSPoint(width, 0), level: 0),
                    nameof(WebWidth),
                    width),
            };
            DrawingInfo = new CSDrawingInfo(path, annotations);

            this.RaisePropertyChanged(nameof(WebWidth));
            this.RaisePropertyChanged(nameof(Height));
            this.RaisePropertyChanged(nameof(DrawingInfo));
        })
            .Subscribe(
                _ =>
                {
                }, // Do nothing as the changes of the cross-sections are managed in each of the individual views.
                ex => Log.Error(ex.Message));
    }

    public RectangularSection CrossSection => _crossSection.Value!;
    public CSDrawingInfo DrawingInfo { get; private set; }

    public Length WebWidth
    {
        get => _webWidth;
        set
        {
            // The field is set before validating because the validator reads the property. An
            // invalid value stays in the field and shows as an error but is not sent to the model.
            _webWidth = value;
            if (RaiseValidation(nameof(WebWidth)).IsValid)
                _modelService.UpdateCrossSection(CrossSection.UpdateWith(webWidth: value));
        }
    }

    public Length Height
    {
        get => _height;
        set
        {
            _height = value;
            if (RaiseValidation(nameof(Height)).IsValid)
                _modelService.UpdateCrossSection(CrossSection.UpdateWith(height: value));
        }
    }
}
