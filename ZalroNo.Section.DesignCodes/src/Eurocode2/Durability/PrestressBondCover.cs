using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability
{
    /// <summary>
    /// Table 4.2's bond-cover figure for a pre-tensioned strand (Note to
    /// EN 1992-1-1 Table 4.2).
    /// </summary>
    public static partial class PrestressBondCover
    {

        /// <summary>
        /// The 80 mm ceiling on a duct's bond cover.
        /// </summary>
        public static readonly Length DuctCeiling = Length.FromMillimeters(80);

        /// <summary>
        /// Table 4.2's bond-cover figure for a pre-tensioned strand —
        /// `c_min,b = 1.5 φ` (Note to Table 4.2), returned as a derivation.
        /// </summary>
        public static CalcValue<Length> ForPreTensionedStrand(Length strandDiameter)
        {
            // A 12.5 mm strand gives 1.5 × 12.5 = 18.75 mm. The diameter enters in millimetres,
            // which matches the millimetre unit NoteStep puts on the result.
            return NoteStep(new Const(1.5, null) * new Var("\\phi_{\\mathrm{strand}}", strandDiameter.Millimeters, "mm")
            {
                Label = "strand diameter"
            });
        }

        /// <summary>
        /// Wraps a derivation as the `c_min,b,p` step, referenced to the
        /// Note to Table 4.2.
        /// </summary>
        private static CalcValue<Length> NoteStep(Expr derivation)
        {
            // Every strand bond cover is labelled c_min,b,p and tagged with the same Table 4.2
            // Note reference, so one figure reads the same wherever it is shown.
            return (Expr.Step("c_min,b,p", derivation, description: "Tendon bond cover",
                conversion: UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 Table 4.2 Note",
            }).AsCalcValue<Length>();
        }
    }
}
