/*
 * Wraps one Calculation<T> for display: its result, the LaTeX text of its equation lines, the two
 * optional edge reinforcements and a cross-section view model. The view copies these from the
 * constructor and only reads them afterwards. The two live parts are the copy command and
 * IsInfoPopupOpen, which drive a clipboard service and the shared DesignCheckInspectionService.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Controls;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class CalculationViewModel<T> : ViewModelBase where T : IComparable<T>
{
    private readonly DesignCheckInspectionService _inspectionService;
    /// <summary>
    /// May be null; it is passed to the inspection service while the info popup is open.
    /// </summary>
    private readonly XKey? _locationCoordinate;

    public CalculationViewModel(
        Calculation<T> calculation,
        ICrossSectionViewModel<IConcreteSection>? crossSectionViewModel,
        CrossSectionReinforcement? upperEdgeReinforcement,
        CrossSectionReinforcement? lowerEdgeReinforcement,
        string shortDescription = "",
        string extraInfo = "",
        XKey? locationCoordinate = null,
        DesignCheckInspectionService? inspectionService = null)
        : base("")
    {
        _inspectionService = inspectionService ?? Locator.Current.GetService<DesignCheckInspectionService>()!;
        _locationCoordinate = locationCoordinate;
        Result = calculation.Result;
        ShortDescription = shortDescription;
        ExtraInfo = extraInfo;
        CrossSectionViewModel = crossSectionViewModel;
        UpperEdgeReinforcement = upperEdgeReinforcement;
        LowerEdgeReinforcement = lowerEdgeReinforcement;
        // The cross-section is shown when at least one edge has reinforcement, even if the
        // cross-section view model itself is null.
        IsCrossSectionVisible = upperEdgeReinforcement != null || lowerEdgeReinforcement != null;
        // A null equation list becomes an empty list, so the view can bind to it without a null
        // check.
        LatexEquations = calculation.LatexEquationLines?.Select(x => x.NormalLatex).ToList() ?? [];

        // Runs on the main-thread scheduler because it copies a WPF StackPanel to the clipboard
        // and then shows a toast.
        CopyToClipboardCommand = this.CreateObservableCommand<StackPanel>(control =>
            {
                ClipboardService.CopyElementToClipboard(control);
                MainViewModel.ShowInformationToast("Copied to clipboard.");
            },
            nameof(CopyToClipboardCommand),
            scheduler: RxSchedulers.MainThreadScheduler);

        // Skip(1) drops the false that WhenAnyValue emits on subscription, so building the view
        // model does not clear the inspected coordinate. After that, opening the popup sets this
        // calculation's coordinate and closing it sets null.
        this.WhenAnyValue(x => x.IsInfoPopupOpen)
            .Skip(1)
            .Subscribe(isOpen => _inspectionService.SetInspectedCoordinate(isOpen ? _locationCoordinate : null));
    }

    public ReactiveCommand<StackPanel, Unit> CopyToClipboardCommand { get; }

    public T Result { get; }

    public string ShortDescription { get; }

    public string ExtraInfo { get; }

    public bool IsCrossSectionVisible { get; }

    public CrossSectionReinforcement? UpperEdgeReinforcement { get; }

    public CrossSectionReinforcement? LowerEdgeReinforcement { get; }

    public ICrossSectionViewModel<IConcreteSection>? CrossSectionViewModel { get; }

    public List<string> LatexEquations { get; }

    [Reactive] public bool IsInfoPopupOpen { get; set; }
}
