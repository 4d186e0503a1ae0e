using UnitsNet;
using Expr = ZalroNo.Section.DomainObjects.Expressions.StepExpr;
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength
{
    /// <summary>
    /// What one design situation reads of the lever arm: its source for the two
    /// positions it uses — the resistance lever arm z for V_Rd,s, and the
    /// lever arm the chord force is taken about.
    /// </summary>
    public sealed record ShearLeverArmReading
    {
        /// <summary>
        /// This source and Chord may differ, for example Defined here while the chord stays Solved.
        /// </summary>
        public required ShearLeverArmSource Resistance { get; init; }
        public required ShearLeverArmSource Chord { get; init; }
    }
}
