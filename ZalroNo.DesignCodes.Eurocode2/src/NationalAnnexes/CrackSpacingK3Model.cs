/*
 * Computes a dimensionless factor from bar diameter and cover by one of three fixed rules, each a
 * nested subclass. Callers use Evaluate directly or branch on the kind through Match.
 */
using System.Diagnostics;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public abstract class CrackSpacingK3Model
{
    /// <summary>
    /// Private, so only the nested classes can derive, which keeps the three cases of Match
    /// complete.
    /// </summary>
    private CrackSpacingK3Model() { }

    public abstract double Evaluate(Length phi, Length cover);

    public T Match<T>(Func<Constant, T> constant, Func<PhiOverCover, T> phiOverCover, Func<CoverScaled, T> coverScaled) => this switch
    {
        Constant c => constant(c),
        PhiOverCover p => phiOverCover(p),
        CoverScaled s => coverScaled(s),
        _ => throw new UnreachableException(),
    };

    public sealed class Constant : CrackSpacingK3Model
    {
        private readonly double _value;

        public Constant(double value) => _value = value;

        /// <summary>
        /// Ignores both lengths and returns the value given to the constructor.
        /// </summary>
        public override double Evaluate(Length phi, Length cover) => _value;
    }

    public sealed class PhiOverCover : CrackSpacingK3Model
    {
        public PhiOverCover(string citation) => Citation = citation;

        public string Citation { get; }

        /// <summary>
        /// Converts both lengths to millimetres first; phi 16 mm with cover 32 mm gives 7 × 16 / 32
        /// = 3.5.
        /// </summary>
        public override double Evaluate(Length phi, Length cover) => 7.0 * phi.Millimeters / cover.Millimeters;
    }

    public sealed class CoverScaled : CrackSpacingK3Model
    {
        public const double Coefficient = 3.4;
        public const double ReferenceCover_mm = 25.0;
        public const double Exponent = 2.0 / 3.0;

        public CoverScaled(string citation) => Citation = citation;

        public string Citation { get; }

        /// <summary>
        /// Ignores phi. A cover of 25 mm gives 3.4, and 50 mm gives 3.4 × 0.5^(2/3) ≈ 2.14, so a
        /// larger cover lowers the result.
        /// </summary>
        public override double Evaluate(Length phi, Length cover) =>
            Coefficient * Math.Pow(ReferenceCover_mm / cover.Millimeters, Exponent);
    }
}
