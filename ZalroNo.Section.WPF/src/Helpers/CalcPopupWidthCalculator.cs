using System.Windows;
using System.Windows.Documents;
using ZalroNo.Desktop.Services;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Pure width policy for the calculation popup — an ideal width and a narrowest width above
/// the same 400-DIP reading floor. Reads no live WPF state — every metric enters as an explicit
/// parameter, so the policy is unit-testable.
/// <list type="bullet">
/// <item><description><b>Ideal</b> — widest step (formula ink + reserved gutter, or its caption) + chrome,
/// clamped between the floor and the available width.</description></item>
/// <item><description><b>Narrowest</b> — widest indivisible formula fragment + gutter + chrome: the narrowest
/// width at which no formula needs scaling.</description></item>
/// </list>
/// </summary>
public static class CalcPopupWidthCalculator
{
    /// <summary>Hard floor: the popup never opens narrower than 400 DIP.</summary>
    public const double FloorWidth = 400.0;

    /// <summary>Formula reading size feeding the estimator.</summary>
    private const double FormulaScale = 14.0;

    /// <summary>
    /// The comfort width for a step shown on one line. A step whose full formula + gutter + chrome
    /// fits within it contributes its one-line formula width to the ideal width; wider steps
    /// contribute their narrowest wrapped formula width instead.
    /// </summary>
    private const double OneLineComfortWidth = 900.0;

    /// <summary>Horizontal padding + border + inter-column margin outside the formula grid, in DIPs.</summary>
    private const double HorizontalChrome = 80.0;

    /// <summary>
    /// The widest the popup's <b>ink</b> may reasonably be made — content width plus the
    /// interior chrome the card adds around the formula grid (<see cref="HorizontalChrome"/>).
    /// </summary>
    public static double ReadingCap(double contentWidth) => contentWidth + HorizontalChrome;

    /// <summary>
    /// The ideal comfortable popup width for <paramref name="steps"/>. <paramref name="availableWidth"/>
    /// is the ceiling and is floor-clamped. The formula ink is measured through
    /// <see cref="LatexMeasurementService.EstimateWidth"/>; the caption through the caller's
    /// <paramref name="measureCaption"/> (a delegate so the policy stays WPF-free). Captions are
    /// clamped at 820 DIPs because captions wrap normally.
    /// </summary>
    public static double ComputeIdealWidth(
        IReadOnlyList<CalculationStep> steps,
        double availableWidth,
        Func<string, double> measureCaption)
    {
        // The ceiling is never below the floor, so the Math.Clamp below never gets a max smaller
        // than its min, which would throw.
        var effectiveCap = Math.Max(FloorWidth, availableWidth);
        // With no steps the result is the floor, whatever width is available.
        if (steps.Count == 0)
        {
            return FloorWidth;
        }
        var widestRow = 0.0;
        foreach (var step in steps)
        {
            var gutter = ReferenceGutterMetrics.EstimateReservedWidth(step.Reference, step.Explanation);
            var fullFormulaWidth = LatexMeasurementService.Instance.EstimateWidth(step.LaTeX, FormulaScale);
            // For example, a 700 DIP formula with a 60 DIP gutter totals 840 with chrome, which is
            // within 900, so its one-line width counts. A formula that is too wide counts only by
            // its widest wrapped fragment.
            var formulaWidth = fullFormulaWidth + gutter + HorizontalChrome <= OneLineComfortWidth
                ? fullFormulaWidth
                : MinWrappedFormulaWidth(step.LaTeX);
            // 820 plus the 80 DIP chrome equals the 900 DIP comfort width, so a long caption alone
            // cannot push the popup past it.
            var captionWidth = Math.Min(measureCaption(step.Description), 820.0);
            // The gutter sits beside the formula only; the caption row does not share it.
            var stepWidth = Math.Max(formulaWidth + gutter, captionWidth);
            if (stepWidth > widestRow)
            {
                widestRow = stepWidth;
            }
        }
        // For example, a widest row of 500 becomes 580 and is then kept within [400,
        // effectiveCap].
        return Math.Clamp(widestRow + HorizontalChrome, FloorWidth, effectiveCap);
    }

    /// <summary>
    /// The narrowest total popup width at which no step's formula needs scaling:
    /// <c>Max(floor, ComputeNarrowestContentWidth + HorizontalChrome)</c>.
    /// </summary>
    public static double ComputeNarrowestWidth(IReadOnlyList<CalculationStep> steps) =>
        Math.Max(FloorWidth, ComputeNarrowestContentWidth(steps) + HorizontalChrome);

    /// <summary>
    /// The largest, over all steps, of the narrowest wrapped formula width plus the step's
    /// reserved gutter width; 0 when there are no steps.
    /// </summary>
    public static double ComputeNarrowestContentWidth(IReadOnlyList<CalculationStep> steps) =>
        steps.Count == 0
            ? 0
            : steps.Max(step =>
                MinWrappedFormulaWidth(step.LaTeX) +
                ReferenceGutterMetrics.EstimateReservedWidth(step.Reference, step.Explanation));

    /// <summary>
    /// The estimated ink width of the widest indivisible fragment of the formula. The formula is
    /// split at <c>" = "</c>; with fewer than three parts the whole formula is measured. Otherwise
    /// each part after the first is measured together with the first part as prefix (and a
    /// trailing <c>=</c> for all but the last), and the widest wins. The caller adds
    /// <see cref="HorizontalChrome"/> and the gutter reservation.
    /// </summary>
    private static double MinWrappedFormulaWidth(string latex)
    {
        // An empty or whitespace formula adds no width, so only its gutter counts.
        if (string.IsNullOrWhiteSpace(latex))
        {
            return 0.0;
        }
        var fragments = latex.Split(" = ");
        // With at most one " = " there is no interior break point, so the whole formula is treated
        // as indivisible.
        if (fragments.Length < 3)
        {
            return LatexMeasurementService.Instance.EstimateWidth(latex, FormulaScale);
        }
        // For example, "A = B = C" is measured as "A = B =" and "A = C". Each fragment carries the
        // left-hand side as its prefix.
        var prefix = fragments[0];
        var widest = 0.0;
        for (var i = 1; i < fragments.Length; i++)
        {
            var indivisibleLatex = i < fragments.Length - 1
                ? $"{prefix} = {fragments[i]} ="
                : $"{prefix} = {fragments[i]}";
            var indivisibleWidth = LatexMeasurementService.Instance.EstimateWidth(indivisibleLatex, FormulaScale);
            if (indivisibleWidth > widest)
            {
                widest = indivisibleWidth;
            }
        }
        return widest;
    }
}
