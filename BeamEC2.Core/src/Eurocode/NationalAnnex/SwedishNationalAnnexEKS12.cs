/*
 * EKS 12 version of the Swedish annex. It takes moment redistribution limits from the library's
 * EKS 12 data and computes durability cover with the clinker share given in the input parameters,
 * rather than the fixed share used by EKS 10 and 11. Every other rule is inherited from EKS 11.
 */
using System;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Core.Reporting;
using UnitsNet;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class SwedishNationalAnnexEKS12 : SwedishNationalAnnexEKS11
{
    /// <summary>
    /// Hides the EKS 11 singleton, so this property returns the EKS 12 class's own instance.
    /// </summary>
    public static new SwedishNationalAnnexEKS12 Instance => lazy.Value;

    private static readonly Lazy<SwedishNationalAnnexEKS12> lazy = new(() => new SwedishNationalAnnexEKS12());

    public override string Name { get; } = "Swedish EKS 12";

    protected override MomentRedistributionLimits MomentRedistributionLimits => ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.SwedishEks12().MomentRedistributionLimits;

    // Due to Table D-1.
    public override Calculation<Length> c_min_dur(ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        var lifeClass = exposureClassParameters.LifeClass;
        var vct = exposureClassParameters.MaxVctEkv;
        // The clinker share comes from the input, and it is also printed in the reference text so
        // the report shows which value fed the lookup.
        var pcKlinker = exposureClassParameters.PCKlinker;

        var res = exposureClassParameters.ExposureClassRule(exposureClass)
            .c_min_dur(lifeClass, pcKlinker, vct);

        return Calculation<Length>.Custom(res, $"c{StringMixins.Sub("min,dur")}", x => x.ToUnitValue(),
            $"({TableReference("Table D-1")}: {exposureClass}, {lifeClass}, vct={vct.ToUnitValue(2, 0).ToLaTeX(false)}, {pcKlinker} PC-Klinker)");
    }
}
