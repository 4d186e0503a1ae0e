using ZalroNo.UI.Models;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Pure popup width bound from the calculation-info content.
/// </summary>
public static class CalculationInfoPopupWidth
{
    private const double ContainerBorderPaddingDockCardAndScrollViewerChrome = 84.0;

    /// <summary>
    /// The larger of <paramref name="controlCap"/> and the content's narrowest unscaled width
    /// (<see cref="CalcPopupWidthCalculator.ComputeNarrowestContentWidth"/>) plus the container
    /// border, padding, dock card and scroll viewer chrome around the formula grid.
    /// </summary>
    public static double MaxWidthFor(PopupContent content, double controlCap)
    {
        // Content can only widen the bound, never narrow it below controlCap. For example, a
        // content width of 500 gives 584, which beats a 560 cap.
        return Math.Max(controlCap,
            CalcPopupWidthCalculator.ComputeNarrowestContentWidth(content.Steps) + ContainerBorderPaddingDockCardAndScrollViewerChrome);
    }
}
