/*
 * Cracking-stress model that always returns the mean tensile strength f_ctm, used through the
 * single shared Instance.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>Cracking stress = the mean tensile strength f_ctm.</summary>
public sealed class FctmCrackingModel : ICrackingStressModel
{
    public static readonly FctmCrackingModel Instance = new();

    private FctmCrackingModel()
    {
    }

    /// <summary>
    /// The characteristic strength and the safety factor are accepted to fit the interface but have
    /// no effect.
    /// </summary>
    public Pressure CrackingStress(Pressure fctm, Pressure fctk_005, double crackSafetyFactor) => fctm;

    public string FormulaLabel => "f_{\\mathrm{ctm}}";

    public string PlainLabel => "the mean tensile strength";

    public CrackingStressForm Form => CrackingStressForm.Fctm;
}
