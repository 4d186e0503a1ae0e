/*
 * Contract for computing a cracking stress from fctm, fctk_005 and a crack safety factor. It also
 * supplies formula and plain-text labels and the CrackingStressForm it uses.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public interface ICrackingStressModel
{
    Pressure CrackingStress(Pressure fctm, Pressure fctk_005, double crackSafetyFactor);

    string FormulaLabel { get; }

    string PlainLabel { get; }

    CrackingStressForm Form { get; }
}
