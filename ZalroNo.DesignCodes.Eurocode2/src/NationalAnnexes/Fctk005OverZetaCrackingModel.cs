using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// National Annex Section 2's safer crack-control cracking stress, f_ctk,0.05/ζ: the characteristic
/// tensile strength (5% fractile) divided by the crack-control safety factor. This is the formula the
/// UK NA's 2023 change gives for the crack control to use, and it is far lower than the EN 1992-1-1
/// formulae, which use the mean tensile strength, f_ctm.
///
/// Section 2's f_ctk,0.05 is the same 5%-fractile tensile strength from EN 1992-1-1 Table 3.1's N2
/// footnote, computed from the flexural strength so the two are numerically equal; the value passed in
/// is the one Section 1 and the EC2 section already item, and stays in the same form.
///
/// ζ is carried on the strength: for a normal concrete it is the two equal installments of the 2023
/// NA, 0.6 then 0.7, each dividing it and deriving a ζ-dependent compression ceiling; for lightweight
/// it is the Table 4.1 interpolation from 0.6 at LC40 to 0.7 at LC60.
///
/// Its worked sections run f_ctm and shift every crack-width anchor 0.4 mm down by the same factor
/// (Section 2, Note 01).
/// </summary>
/// <description>
/// FORMULA: f_ctk,0.05/ζ
///
/// NOTES:
///   - A stress-source question alongside the safety factor and k3: switching NA swaps the cracking
///     stress, and f_ctk,0.05 and f_ctm are not proportional once Table 3.1's multipliers interpolate
///     on their own scale, so a cracking stress that shares intermediate values with a safety factor
///     of 1 does not give back the standard loading.
///     Source: Section 2, Notes 07 and 08.
/// </description>
public sealed class Fctk005OverZetaCrackingModel : ICrackingStressModel
{
    // A stateless, parameterless strategy with no subtype behaviour to specialise: one shared instance
    // rather than constructed.
    public static readonly Fctk005OverZetaCrackingModel Instance = new();

    /// <summary>
    /// Private so Instance stays the only object; callers compare or share it rather than building
    /// their own.
    /// </summary>
    private Fctk005OverZetaCrackingModel() { }

    /// <summary>
    /// fctm is taken only to fit ICrackingStressModel and is ignored here. Example: fctk,0.05 = 2.0
    /// MPa with ζ = 0.8 gives 2.5 MPa. A ζ of zero divides by zero, so callers pass a positive
    /// factor.
    /// </summary>
    public Pressure CrackingStress(Pressure fctm, Pressure fctk_005, double crackSafetyFactor) => fctk_005 / crackSafetyFactor;

    /// <summary>
    /// LaTeX form for rendered reports; keep it in step with CrackingStress and with Form.
    /// </summary>
    public string FormulaLabel => @"f_{\mathrm{ctk,0.05}} / \zeta";
    public string PlainLabel => "the NA's effective tensile strength";

    /// <summary>
    /// The tag lets callers tell this model apart without type checks, and must match the formula
    /// above.
    /// </summary>
    public CrackingStressForm Form => CrackingStressForm.Fctk005OverZeta;
}
