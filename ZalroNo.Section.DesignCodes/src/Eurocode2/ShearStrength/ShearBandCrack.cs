using UnitsNet;
using UnitsNet.Units;

#nullable enable
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;


/// <summary>
/// Where the concrete band cracks under the assumed shear flow direction, and at what tensile stress.
/// Two cases:
/// <list type="bullet">
/// <item><description><see cref="AcrossTheLevel"/> — the band at a level is cracked across its whole width.</description></item>
/// <item><description><see cref="AtAFibre"/> — a single fibre at a level/across point cracks.</description></item>
/// </list>
/// </summary>
internal abstract record ShearBandCrack
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so AcrossTheLevel and AtAFibre
    /// are the only cases.
    /// </summary>
    private ShearBandCrack() { }

    public abstract double StressMPa
    {
        get;
    }

    public abstract string Note(ShearAxis axis, SectionAxisLetters letters, Pressure f_ctd);

    /// <param name="LevelMm">The level that cracks across (for <see cref="ShearAxis.Vy"/> a level is a <i>z</i>&#8209;level, for <see cref="ShearAxis.Vx"/> an <i>y</i>&#8209;level).</param>
    /// <param name="StressMPa">The tensile stress at which the level cracks.</param>
    public sealed record AcrossTheLevel(double LevelMm, double StressMPa) : ShearBandCrack
    {
        /// <summary>
        /// Overriding with the positional parameter as initialiser makes the record's own value
        /// satisfy the abstract member.
        /// </summary>
        public override double StressMPa
        {
            get;
        } = StressMPa;

        public override string Note(ShearAxis axis, SectionAxisLetters letters, Pressure f_ctd)
        {
            return UncrackedShearLevelCopy.CaseCracksTheBand(letters.Level(axis), Length.FromMillimeters(LevelMm), Pressure.FromMegapascals(StressMPa), f_ctd);
        }
    }

    /// <param name="LevelMm">The level of the cracked point.</param>
    /// <param name="AcrossMm">The across coordinate of the cracked fibre.</param>
    /// <param name="StressMPa">The tensile stress at which the fibre cracks.</param>
    public sealed record AtAFibre(double LevelMm, double AcrossMm, double StressMPa) : ShearBandCrack
    {
        public override double StressMPa
        {
            get;
        } = StressMPa;

        public override string Note(ShearAxis axis, SectionAxisLetters letters, Pressure f_ctd)
        {
            // Vx swaps the pair so the note gets coordinates in the same order for both axes;
            // under Vx the level is a y-level. Any other axis value throws
            // SwitchExpressionException.
            var (acrossMm, levelMm) = axis switch
            {
                ShearAxis.Vy => (AcrossMm, LevelMm),
                ShearAxis.Vx => (LevelMm, AcrossMm),
            };
            return UncrackedShearLevelCopy.CaseCracksTheBandAtAFibre(letters, Length.FromMillimeters(acrossMm), Length.FromMillimeters(levelMm), Pressure.FromMegapascals(StressMPa), f_ctd);
        }
    }
}
