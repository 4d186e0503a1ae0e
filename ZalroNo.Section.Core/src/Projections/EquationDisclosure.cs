/*
 * Builds the disclosure shown for one combination equation. Its caption, description and formula
 * come from CombinationEquations. Its parameters are picked from a fixed catalogue of resolved
 * values by looking for each symbol in the formula text. The catalogue reads the National Annex
 * and the project's safety class factor and formats every value to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The combination equation in force, disclosed for an engineer to see
/// together with the application parameters its formula uses.
/// </summary>
public sealed record EquationDisclosure
{
    public required string Caption { get; init; }

    public required string Description { get; init; }

    public required string Formula { get; init; }

    public required ImmutableList<ResolvedCombinationParameter> Parameters { get; init; }

    /// <summary>
    /// The equation in force for a key, with the application parameters its
    /// formula uses.  Deterministic, with no side effects.
    /// </summary>
    /// <param name="equationKey">The combination equation to disclose.</param>
    /// <param name="set">The combination equations in force.</param>
    /// <param name="nationalAnnex">The supplied National Annex.</param>
    /// <param name="safetyClassFactor">This project's safety_class_factor.</param>
    public static EquationDisclosure For(
        CombinationEquationKey equationKey,
        CombinationEquationSet set,
        IEurocode2NationalAnnex nationalAnnex,
        double safetyClassFactor)
    {
        // Description and Formula both come from this resolved equation, while Caption is looked
        // up separately from the same key and set.
        var resolved = CombinationEquations.ResolveAnywhere(
            equationKey,
            set);
        return new EquationDisclosure
        {
            Caption = CombinationEquations.RailCaption(equationKey, set),
            Description = resolved.Description,
            Formula = resolved.Formula,
            Parameters = ParametersIn(resolved.Formula, nationalAnnex,
                safetyClassFactor),
        };
    }

    private static ImmutableList<ResolvedCombinationParameter> ParametersIn(
        string formula, IEurocode2NationalAnnex nationalAnnex,
        double safetyClassFactor)
    {
        // Matching is an ordinal substring test on the formula, and the result keeps catalogue
        // order. The whole catalogue is enumerated on every call, so both National Annex lookups
        // run even when the formula uses none of their symbols.
        return ImmutableList.CreateRange(Catalogue(
            nationalAnnex, safetyClassFactor)
            .Where(p => formula.Contains(p.Symbol, StringComparison.Ordinal)));
    }

    private static IEnumerable<ResolvedCombinationParameter> Catalogue(
        IEurocode2NationalAnnex nationalAnnex, double safetyClassFactor)
    {
        yield return new()
        {
            Symbol = "\\gamma_{\\mathrm{d}}",
            Value = Format(safetyClassFactor),
            Meaning = "Partial factor for the safety class this project is "
                + "designed to.",
        };

        // Xi is listed only when the annex gives a reduction for the variable-dominant permanent
        // case. Any other result leaves it out entirely.
        if (NationalAnnexCombinationFactors.VariableDominantPermanent(
                nationalAnnex)
            is VariableDominantPermanentFactor.Reduction reduction)
            yield return new()
            {
                Symbol = "\\xi",
                Value = Format(reduction.Xi),
                Meaning = "Reduction factor on the unfavourable permanent "
                    + "action, from the National Annex in force.",
            };

        (double unfavourable, double favourable) =
            NationalAnnexCombinationFactors.EquPermanent(
                nationalAnnex.CountryCode);
        // Both EQU factors share one entry, shown for example as 1.10 / 0.90.
        yield return new()
        {
            Symbol = "\\gamma_{\\mathrm{G,EQU}}",
            Value = Format(unfavourable) + " / " + Format(favourable),
            Meaning = "Permanent action, unfavourable / favourable, from the "
                + "National Annex in force.",
        };
    }

    /// <summary>
    /// The invariant culture keeps the decimal point the same whatever the machine's locale, so 1.1
    /// always becomes 1.10.
    /// </summary>
    private static string Format(double value)
        => value.ToString("0.00", CultureInfo.InvariantCulture);
}
