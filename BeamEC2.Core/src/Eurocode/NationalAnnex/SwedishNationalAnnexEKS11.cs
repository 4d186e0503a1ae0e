/*
 * EKS 11 version of the Swedish annex, reusing the EKS 10 rules except for three things. It takes
 * moment redistribution limits from the external design-code library and drops the security class
 * factor on permanent EQU loads. It also generates the STR load combinations itself: one 6.10a
 * combination from the permanent loads and one 6.10b combination for each leading variable load,
 * using the inherited factor methods. An envelope over their ids is added when there is more than
 * one combination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class SwedishNationalAnnexEKS11 : SwedishNationalAnnexEKS10
{
    /// <summary>
    /// Hides the base singleton, so this property returns the EKS 11 class's own lazily created
    /// instance.
    /// </summary>
    public static new SwedishNationalAnnexEKS11 Instance => lazy.Value;

    private static readonly Lazy<SwedishNationalAnnexEKS11> lazy = new(() => new SwedishNationalAnnexEKS11());

    public override string Name { get; } = "Swedish EKS 11";
    /// <summary>
    /// The limits are read from the library on each access rather than stored in this class.
    /// </summary>
    protected override MomentRedistributionLimits MomentRedistributionLimits => ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.SwedishEks11().MomentRedistributionLimits;

    public override LoadFactorPair Get610EQU(LoadCase loadCase, double securityClassFactor,
        LoadCase? mainVariableLoadCase = null)
    {
        return loadCase.Duration == LoadCaseDuration.Permanent
            ? (loadCase, 1.1, 0.9) // No high security class factor for permanent load in EQU.
            : (loadCase == mainVariableLoadCase,
                1.5 * securityClassFactor) switch
            {
                (true, _) => (loadCase, 1.5 * securityClassFactor, 0),
                (_, _) => (loadCase, 1.5 * loadCase.Psi0 * securityClassFactor, 0)
            };
    }

    /// <inheritdoc />
    public override IEnumerable<ILoadCombination> GetSTRCombinations(double securityClassFactor,
        IReadOnlyCollection<LoadCase> loadCases, Func<string, Guid> getId)
    {
        // An empty input yields no combinations at all, not even an envelope.
        if (loadCases.Count == 0)
        {
            yield break;
        }

        // Any load case whose duration is not Permanent is treated as variable.
        var permanentLoadCases = loadCases.Where(x => x.Duration == LoadCaseDuration.Permanent).ToList();
        var variableLoadCases = loadCases.Where(x => x.Duration != LoadCaseDuration.Permanent).ToList();

        var loadCombsToEnvelope = new List<Guid>();

        if (permanentLoadCases.Count != 0)
        {
            // 6.10a uses only the permanent load cases and is produced only when at least one
            // exists.
            var comb610a = LoadComb.AutoGenerate(getId, UlsCombinationNames.Str610a,
                permanentLoadCases, lc => Get610aSTR(lc, securityClassFactor), addLd: true);
            yield return comb610a;

            loadCombsToEnvelope.Add(comb610a.Id);
        }

        foreach (var mainVariableLoadCase in variableLoadCases)
        {
            // Each variable case leads once over the full load case list. The name gets " - " plus
            // the case name only when there are several variable cases, which keeps the names
            // distinct.
            var comb610B = LoadComb.AutoGenerate(getId,
                variableLoadCases.Count == 1 ? UlsCombinationNames.Str610b : UlsCombinationNames.Str610b + " - " + mainVariableLoadCase.Name,
                loadCases, lc => Get610bSTR(lc, securityClassFactor, mainVariableLoadCase), addLd: true);
            yield return comb610B;
            loadCombsToEnvelope.Add(comb610B.Id);
        }


        // Two permanent and two variable cases give 6.10a, two 6.10b combinations and an envelope
        // over three ids, while a single combination gets no envelope. Because this is an
        // iterator, the envelope comes only after all the others have been enumerated.
        if (loadCombsToEnvelope.Count > 1)
            yield return new EnvelopeCombination(getId, UlsCombinationNames.StrEnvelope, loadCombsToEnvelope, addLd: true);
    }
}
