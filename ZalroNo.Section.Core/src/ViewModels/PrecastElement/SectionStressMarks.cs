using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Which stress marks the section diagram themes with a checked result. Only a
/// concrete compression check with a limit in MPa gets a demand and a limit mark.
/// </summary>
public static class SectionStressMarks
{
    // Only a limit declared in MPa is marked.
    private const string Megapascals = "MPa";

    public static CheckedStressMarks? Of(DesignCheckResult check)
    {
        ArgumentNullException.ThrowIfNull(check);

        if (!ReadsConcreteCompression(check.CheckType))
        {
            return null;
        }

        // One demand against its design limit; anything else is hatched as is.
        var figures = DemandLimitProjection.Figures(check);

        // The unit is wrapped as inline math and flattened before an exact match with "MPa". A
        // check with no demand-limit figures, or any other unit, gets no marks.
        if (figures is null || InlineMathPlainText.Flatten($"${figures.Unit}$") != Megapascals)
        {
            return null;
        }

        return new CheckedStressMarks(
            Mark(figures.Demand),
            Mark(figures.Limit),
            figures.Exceeds
        );
    }

    /// <summary>
    /// The side a design check reads, for wording that does not hang the story off an
    /// angle (the limit in a headroom sentence). Null when the check has no stress marks.
    /// </summary>
    public static string? Direction(DesignCheckResult check) => Of(check) is null ? null : "compression";

    private static StressMark Mark(
        PrintedOperand operand
    )
    {
        var label = InlineMathPlainText.Flatten($"${operand.SymbolLatex}$");
        // Only the first underscore splits the label. For example, "a_b_c" gives Symbol "a" and
        // Sub "b_c". A label with no underscore keeps an empty Sub.
        var underscore = label.IndexOf('_', StringComparison.Ordinal);

        return underscore < 0
            ? new StressMark(Symbol: label, Index: "", Figure: Compressive(operand.Figure), Compression_MPa: operand.Value)
            : new StressMark(Symbol: label[..underscore], Index: label[(underscore + 1)..], Figure: Compressive(operand.Figure), Compression_MPa: operand.Value);
    }

    /// <summary>
    /// The marked stresses are compression, so the printed magnitude gets a leading minus.
    /// </summary>
    private static string Compressive(string magnitude) => $"-{magnitude}";

    /// <summary>
    /// A defined type not listed here yields no marks. A value outside the enum throws instead of
    /// being treated as unmarked.
    /// </summary>
    private static bool ReadsConcreteCompression(DesignCheckType type) => type switch
    {
        DesignCheckType.SlsConcreteStress
            or DesignCheckType.SlsConcreteStressQuasiPermanent
            or DesignCheckType.PrestressTransferConcrete => true,
        _ when Enum.IsDefined(type) => false,
        _ => throw new SwitchExpressionException(type),
    };
}
