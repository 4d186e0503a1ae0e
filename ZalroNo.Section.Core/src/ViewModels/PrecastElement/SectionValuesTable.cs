using System.Collections.Immutable;
using System.Runtime.InteropServices;

using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One row of the section-values table: a quantity in each of the concrete, transformed
/// and - when a unit has one - composite section.
/// </summary>
public sealed record SectionValueRow(string Symbol, string Formula, string Unit,
                                     string? Name, string? ShortName,
                                     string? Concrete, string? Transformed, string? Composite);

/// <summary>
/// The section values as the page reports them: area, centroid height, second moment and
/// the two section moduli. <c>Symbol</c> is math-mode markup; <c>Formula</c> names each
/// quantity.
/// </summary>
public static class SectionValuesTable
{
    public const string Heading = "Section values";
    public const string PropertiesHeading = "Section properties";
    /// <summary>
    /// These three strings are both the column headings and the keys SelectColumn matches, so
    /// callers must pass them unchanged.
    /// </summary>
    public const string Concrete = "Concrete";
    public const string Transformed = "Transformed";
    public const string Composite = "Composite";

    public const string ConcreteTip = "The concrete section alone, as the Geometry page computes it";
    public const string TransformedTip = "Strands and bars counted by their modulus over the unit's E_cm";
    public const string CompositeTip = "Unit, topping, strands and bars, counted by their modulus over the unit's E_cm";

    /// <summary>
    /// The table's rows as they stand, in the section's engineering units.
    /// </summary>
    public static ImmutableArray<SectionValueRow> Rows(SectionValues values) =>
    [
        Row("$A$", "A", "mm²", "Section area", "Area", values, set => set.A.SquareMillimeters),
        Row("$y_{c}$",        "y_{\\mathrm{c}}", "mm",     "Centroid above the soffit", "Centroid", values, set => set.CentroidHeight.Millimeters),
        Row("$I$",            "I",               "×10⁶ mm⁴", "Second moment of area", "Second moment", values,
            set => set.I.MillimetersToTheFourth / 1e6),
        Row("$W_{top}$",      "W_{\\mathrm{top}}", "×10³ mm³", "Section modulus at the top", "Top modulus", values,
            set => set.W_top.CubicMillimeters / 1000d),
        Row("$W_{bot}$",      "W_{\\mathrm{bot}}", "×10³ mm³", "Section modulus at the soffit", "Bottom modulus", values,
            set => set.W_bottom.CubicMillimeters / 1000d),
    ];

    /// <summary>
    /// The columns the table shows: concrete and transformed always, composite when the
    /// unit has one.
    /// </summary>
    public static ImmutableArray<string> Columns(bool hasComposite) =>
        hasComposite ? [Concrete, Transformed, Composite] : [Concrete, Transformed];

    /// <summary>
    /// The table reduced to one column. Any column other than concrete or an available
    /// composite falls back to the transformed values.
    /// </summary>
    public static ImmutableArray<SelectedSectionValueRow> SelectColumn(
        ImmutableArray<SectionValueRow> rows, string column) =>
    [
        .. rows.Select(row =>
        {
            // Only an exact match on Concrete or Composite picks those values. Composite is taken
            // only when the row has one, and any other string, including an unknown one, falls
            // back to Transformed.
            string? value = column switch
            {
                Concrete => row.Concrete,
                Composite when row.Composite is not null => row.Composite,
                _ => row.Transformed,
            };
            // The null-forgiving operators hold for rows built by Rows, which always fill Name,
            // ShortName, Concrete and Transformed. The value picked above is then never null.
            return new SelectedSectionValueRow(
                Label: row.ShortName!, Formula: row.Formula, Value: value!, Unit: row.Unit, ToolTip: row.Name!);
        }),
    ];

    private static SectionValueRow Row(string symbol, string formula, string unit, string name, string shortName,
                                       SectionValues values, Func<SectionValueSet, double> read)
    {
        // With no composite section the Composite cell stays null, which SelectColumn relies on to
        // fall back to Transformed.
        SectionValueSet? composite = values.Composite;
        return new SectionValueRow(symbol, formula, unit, name, shortName,
                                   Whole(read(values.Concrete)), Whole(read(values.Transformed)),
                                   composite is not null ? Whole(read(composite)) : null);
    }

    /// <summary>Whole-number display of the quantity.</summary>
    private static string Whole(double value) => value.ToString("N0", DisplayDecimals.TextNumberFormat);
}
