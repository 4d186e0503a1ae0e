using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.ViewModels.Base;
namespace ZalroNo.Section.Core.ViewModels;

public partial class ReportViewModel : RoutableViewModelBase
{
    public ReportViewModel(IScreen hostScreen)
        : base(hostScreen, "report")
    {
    }

    #region Properties

    /// <summary>
    /// Each field becomes a generated public property that raises change notifications; sections
    /// start included by default.
    /// </summary>
    [Reactive]
    private bool _includeGeometry = true;

    [Reactive]
    private bool _includeMaterials = true;

    [Reactive]
    private bool _includeReinforcement = true;

    [Reactive]
    private bool _includeShear = true;

    [Reactive]
    private bool _includeLoadCases = true;

    [Reactive]
    private bool _includeCombinations = true;

    [Reactive]
    private bool _includeResults = true;

    [Reactive]
    private string _selectedFormat = "PDF";

    [Reactive]
    private bool _includeCalculationSteps = true;

    [Reactive]
    private bool _includeDiagrams = true;

    /// <summary>
    /// Left at false, unlike the other sections, so interaction diagrams are only added when the
    /// user opts in.
    /// </summary>
    [Reactive]
    private bool _includeInteractionDiagrams;

    [Reactive]
    private bool _includeEC2References = true;

    #endregion

    #region Commands

    [ReactiveCommand]
    private void ExportReport()
    {
    }

    #endregion
}
