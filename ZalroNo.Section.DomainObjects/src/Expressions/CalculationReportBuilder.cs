#nullable enable
using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
///     Fluent builder for assembling a <see cref="CalculationReport" /> from sections.
///     Use this for multi-section reports where some steps are grouped under
///     a heading (e.g. Moment Resistance, Serviceability Deflection, Crack Width).
/// </summary>
public sealed class CalculationReportBuilder
{
    /// <summary>
    /// Sections are kept in call order. Build passes this list without copying, so sections added
    /// after Build also show up in the report already built.
    /// </summary>
    private readonly List<CalculationSection> _sections = [];

    /// <summary>
    ///     Creates a new builder.
    /// </summary>
    public static CalculationReportBuilder Create() => new();

    /// <summary>
    ///     Adds a section containing steps from leaf vars.
    /// </summary>
    public CalculationReportBuilder Section(string title, params Var[] vars)
    {
        // FromVar passes no formula, so these steps render as plain "symbol = value" rows.
        _sections.Add(new CalculationSection(title, vars.Select(CalculationStep.FromVar).ToList()));
        return this;
    }

    /// <summary>
    ///     Adds a section containing steps from composite named expressions.
    /// </summary>
    public CalculationReportBuilder Section(string title, params NamedExpr[] exprs)
    {
        // FromNamedExpr uses Inner as the formula, so these steps render the full derivation.
        _sections.Add(new CalculationSection(title, exprs.Select(CalculationStep.FromNamedExpr).ToList()));
        return this;
    }

    /// <summary>
    ///     Adds a section with explicit steps.
    /// </summary>
    public CalculationReportBuilder Section(string title, params CalculationStep[] steps)
    {
        // The steps are copied into a new list, so later changes to the caller's array do not
        // reach the section.
        _sections.Add(new CalculationSection(title, steps.ToList()));
        return this;
    }

    /// <summary>
    ///     Builds the assembled <see cref="CalculationReport" />.
    /// </summary>
    public CalculationReport Build() => new(_sections);
}
