using System.Windows;

using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The rows of the core-fill editing surface — number of filled
/// cores, fill length and fill grade.
/// </summary>
public partial class CoreFillRows
{
    /// <summary>
    /// Instantiates the row block and wires its option binding
    /// against the bundled <see cref="FinalBearingEndViewModel"/>.
    /// </summary>
    public CoreFillRows()
    {
        // Must run before the binding, which needs FillGradeOptions to exist.
        InitializeComponent();

        // Each grade is keyed by its Label, so grades sharing a label cannot be told apart.
        SegmentedChoiceBinding.BindOptions<FinalBearingEndViewModel, ConcreteGradeOption>(
            FillGradeOptions,
            viewModel => viewModel.WhenAnyValue(x => x.FillGrades),
            choice => choice.Label,
            viewModel => viewModel.ChooseFillGradeCommand);
    }
}
