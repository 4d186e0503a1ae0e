/*
 * Holds one editor view model per section shape, all sharing the model service, and keeps the
 * selected editor in step with the model's current section in both directions. A change in the
 * model picks the matching editor without writing back to the model. A user's choice of type picks
 * the editor and pushes that editor's section to the model.
 */
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using FluentValidation;
using ReactiveUI;
using Serilog;
using UnitsNet;
using UnitsNet.Units;
using System.Numerics;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class CrossSectionsViewModel : ViewModelBase
{
    private CrossSectionType _selectedCrossSectionType;
    private ICrossSectionViewModel<IConcreteSection>? _selectedCrossSection;

    private readonly RectangularSectionViewModel _rectangularSectionViewModel;
    private readonly TSectionViewModel _tSectionViewModel;
    private readonly SlabStripSectionViewModel _slabStripSectionViewModel;
    private ModelService _modelService;

    public CrossSectionsViewModel(SettingsService? settingsService = null, ModelService? modelService = null) : base("Cross Section")
    {
        SettingsService = settingsService ??
                          Splat.Locator.Current.GetService<SettingsService>();
        _modelService = modelService ??
                        Splat.Locator.Current.GetService<ModelService>();
        _rectangularSectionViewModel = new RectangularSectionViewModel(_modelService);
        _tSectionViewModel = new TSectionViewModel(_modelService);
        _slabStripSectionViewModel = new SlabStripSectionViewModel(_modelService);

        // Switch between Rectangular, T-section through the change of the cross section of the model service.
        _modelService.WhenAnyValue(x => x.BeamModel.CrossSection)
            .Do(crossSection =>
            {
                // Exact type checks mean a subclass of these sections matches none of them, so the
                // selection stays as it was while change notifications still fire.
                if (crossSection.GetType() == typeof(RectangularSection))
                {
                    // Backing fields are set directly so the setters' UpdateCrossSection call is
                    // skipped, and the model is not written back while it is being read.
                    _selectedCrossSectionType = CrossSectionType.Rectangular;
                    _selectedCrossSection = _rectangularSectionViewModel;
                }
                else if (crossSection.GetType() == typeof(TSection))
                {
                    _selectedCrossSectionType = CrossSectionType.TSection;
                    _selectedCrossSection = _tSectionViewModel;
                }
                else if (crossSection.GetType() == typeof(SlabStripSection))
                {
                    _selectedCrossSectionType = CrossSectionType.SlabStrip;
                    _selectedCrossSection = _slabStripSectionViewModel;
                }

                this.RaisePropertyChanged(nameof(SelectedCrossSection));
                this.RaisePropertyChanged(nameof(SelectedCrossSectionType));
            })
            .Subscribe(
                _ =>
                {
                }, // Do nothing as the changes of the cross-sections are managed in each of the individual views.
                ex => Log.Error(ex.Message));
        // Runs after the subscription has applied the model's initial section. Through the setter
        // it selects the rectangular editor and pushes that editor's section to the model even if
        // the type was already Rectangular, because only the change notification depends on an
        // actual change.
        SelectedCrossSectionType = CrossSectionType.Rectangular;
    }

    public SettingsService SettingsService { get; }

    public CrossSectionType SelectedCrossSectionType
    {
        get { return _selectedCrossSectionType; }
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedCrossSectionType, value);
            // An unrecognised enum value keeps the current editor.
            SelectedCrossSection = value switch
            {
                CrossSectionType.Rectangular => _rectangularSectionViewModel,
                CrossSectionType.TSection => _tSectionViewModel,
                CrossSectionType.SlabStrip => _slabStripSectionViewModel,
                _ => SelectedCrossSection
            };
        }
    }

    public ICrossSectionViewModel<IConcreteSection>? SelectedCrossSection
    {
        get { return _selectedCrossSection; }
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedCrossSection, value);
            // Null is ignored. Otherwise the chosen editor's section becomes the model's section,
            // even when the same editor is set again.
            if (value is not null)
            {
                _modelService.UpdateCrossSection(value.CrossSection);
            }
        }
    }
}
