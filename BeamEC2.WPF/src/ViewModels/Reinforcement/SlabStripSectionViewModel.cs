/*
 * Edits the height of a slab strip section; its width is shown but cannot be edited here. It
 * follows the same flow as the rectangular editor: model sections of exactly this type update
 * CrossSection, which rebuilds the outline and annotations, and a valid height is sent back
 * through the model service.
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

public class SlabStripSectionValidator : AbstractValidator<SlabStripSectionViewModel>
{
    public SlabStripSectionValidator()
    {
        // Only height is validated, since width has no setter in this view model.
        RuleFor(x => x.Height).GreaterThan(Length.Zero)
            .WithMessage("Height must be greater than 0.");
    }
}

public class SlabStripSectionViewModel : ValidatableViewModelBase, ICrossSectionViewModel<SlabStripSection>
{
    private readonly ModelService _modelService;

    private readonly ObservableAsPropertyHelper<SlabStripSection?> _crossSection;
    private Length _height;

    public SlabStripSectionViewModel(ModelService? modelService = null) : base(new SlabStripSectionValidator(), "")
    {
        _modelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();

        _crossSection = _modelService.WhenAnyValue(x => x.BeamModel.CrossSection).
            Where(x => x.GetType() == typeof(SlabStripSection)).
            Select(x => (SlabStripSection)x).ToProperty(this, nameof(CrossSection), SlabStripSection.Default);

        this.WhenAnyValue(x => x.CrossSection).Where(x => x is not null).
        Do(crossSection =>
        {
            // Only height has a backing field; width is read from the section each time.
            _height = crossSection.Height;
            var width = (float)crossSection.WebWidth.Millimeters;
            var height = (float)_height.Millimeters;
            var path = FormattableString.Invariant($"M 0,0 h {width} v {height} h {-width} Z");
            // The width annotation is flagged read-only and names the path CrossSection.WebWidth
            // rather than a property of this view model.
            var annotations = new List<CSAnnotation>
            {
                new(
                    new AnnotationLine(new CSPoint(0, height), new CSPoint(0, 0), level: 0),
                    nameof(Height),
                    height),
                new(
                    new AnnotationLine(new CSPoint(0, 0), new CSPoint(width, 0), level: 0),
                    $"{nameof(CrossSection)}.{nameof(crossSection.WebWidth)}",
                    width,
                    true),
            };
            DrawingInfo = new CSDrawingInfo(path, annotations);

            this.RaisePropertyChanged(nameof(Height));
            this.RaisePropertyChanged(nameof(DrawingInfo));
        })
            .Subscribe(
                _ =>
                {
                }, // Do nothing as the changes of the cross-sections are managed in each of the individual views.
                ex => Log.Error(ex.Message));
    }

    public SlabStripSection CrossSection => _crossSection.Value!;
    public CSDrawingInfo DrawingInfo { get; private set; }

    public Length Height
    {
        get => _height;
        set
        {
            // As in the rectangular editor, the value is stored first so validation sees it, and
            // only a valid height reaches the model.
            _height = value;
            if (RaiseValidation(nameof(Height)).IsValid)
                _modelService.UpdateCrossSection(CrossSection.UpdateWith(height: value));
        }
    }
}
