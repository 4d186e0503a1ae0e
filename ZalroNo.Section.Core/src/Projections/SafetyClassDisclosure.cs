using System;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DesignCodes.Common;

namespace ZalroNo.Section.Core.Projections;

/// <summary>The rendered \gamma_{d} disclosure line beside a section's safety-class picker, the rule-level twin of the per-combination safety-factor disclosure.</summary>
/// <remarks>
/// <para>
/// The rule-level surface always prints \gamma_{d}, so the user sees the same factor the
/// per-combination disclosure names.
/// </para>
/// </remarks>
public sealed record SafetyClassDisclosure(SafetyClass Class, double Factor)
{
    /// <summary>True where the safety class reduces the code's design factors, that is where \gamma_{d} differs from 1.00.</summary>
    public bool ReducesFactors => Math.Abs(Factor - 1.0) > 1e-9;

    /// <summary>The \gamma_{d} line as a formula, its factor to two decimals.</summary>
    public string Formula => LaTeX.Formula($"\\gamma_{{\\mathrm{{d}}}} = {Factor:F2}");

    /// <summary>The note the \gamma_{d} number carries, naming it as a disclosure rather than applying it.</summary>
    public string Note => LoadCombinationCopy.SafetyClassNote(Class.GetShortName());
}
