using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability
{
    public static partial class PrestressBondCover
    {
        /// <summary>
        /// Table 4.2's bond-cover figure for a circular post-tensioning duct — `c_min,b = φ_duct`,
        /// capped at <see cref="DuctCeiling"/> (Note to Table 4.2), returned as a derivation.
        /// </summary>
        public static CalcValue<Length> ForDuct(Length ductDiameter)
        {
            // A 60 mm duct gives 60 mm; a 100 mm duct stops at the 80 mm ceiling.
            return NoteStep(Expr.Min(
                new Var("\\phi_{\\mathrm{duct}}", ductDiameter.Millimeters, "mm") { Label = "duct diameter" },
                new Const(DuctCeiling.Millimeters, "mm")));
        }
    }
}
