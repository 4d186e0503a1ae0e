using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// The <b>k1</b> factor of <b>EN 1992-1-1 §6.2.2</b> that scales the effect of the
/// longitudinal stress in the vertical-shear resistance of the slab or wall.
/// </summary>
/// <param name="InCompression">
/// Coefficient applied where the longitudinal force is a compressive (prestressing) force;
/// scales σ<sub>cp</sub>, the mean concrete compressive stress across the slab.
/// </param>
/// <param name="InTension">
/// Coefficient applied where the longitudinal force is a tensile force.
/// </param>
/// <remarks>
/// A closed type: the stipulated value is a single number, but nations have offered two
/// practices, and they are not interchangeable.
/// <para>
/// Reliability is a property of the <i>value</i>, not its origin. Nothing here says whether a
/// given coefficient yields a safe or an unsafe design — that has to be demonstrated against
/// test evidence. What it does say is that a number taken from a page must be identifiable as
/// one, which is why <see cref="Recommended"/> and <see cref="National"/> remain distinct.
/// </para>
/// </remarks>
public abstract record ShearAxialStressK1
{
    /// <summary>
    /// The private constructor limits subclasses to the nested Recommended and National records, so
    /// Match has no other branch to meet.
    /// </summary>
    private ShearAxialStressK1()
    { }

    /// <summary>Coefficient where the longitudinal force is a compressive force.</summary>
    public abstract double InCompression { get; }

    /// <summary><see cref="InCompression"/> where the longitudinal force is a tensile one.</summary>
    public abstract double InTension { get; }

    /// <inheritdoc cref="ShearAxialStressK1"/>
    /// <remarks>
    /// <b>EN 1992-1-1:2004, clause 6.2.2, expression (6.13)</b> — 0,15, the Recommended Value.
    /// </remarks>
    public sealed record Recommended : ShearAxialStressK1
    {
        /// <inheritdoc />
        public override double InCompression => 0.15;

        /// <inheritdoc />
        public override double InTension => 0.15;
    }

    /// <inheritdoc cref="ShearAxialStressK1"/>
    /// <param name="inCompression"><inheritdoc cref="ShearAxialStressK1" path="/param[@name='InCompression']" /></param>
    /// <param name="inTension"><inheritdoc cref="ShearAxialStressK1" path="/param[@name='InTension']" /></param>
    public sealed record National : ShearAxialStressK1
    {
        /// <summary>
        /// Both coefficients are required even where a nation uses one number for both cases.
        /// </summary>
        public National(double inCompression, double inTension)
        {
            // Each coefficient is checked on its own, and the first bad one throws before the
            // second is read, so no National instance exists with an invalid value.
            InCompression = Positive(inCompression, nameof(inCompression));
            InTension = Positive(inTension, nameof(inTension));
        }

        /// <inheritdoc />
        public override double InCompression { get; }

        /// <inheritdoc />
        public override double InTension { get; }

        private static double Positive(double value, string name)
        {
            // Written as a negated comparison so that NaN fails it too; zero, negatives and NaN
            // are all rejected, while positive infinity passes.
            if (!(value > 0))
            {
                // The message, parameter name and rejected value travel with the exception so the
                // failing annex input can be identified.
                throw new ArgumentOutOfRangeException(
                    name,
                    value,
                    "k1 scales σ_cp into the shear resistance, so it is positive.");
            }

            // The value comes back unchanged; only its sign is checked, with no upper bound.
            return value;
        }
    }

    /// <summary>Runs the branch the value holds.</summary>
    public T Match<T>(
        Func<Recommended, T> recommended,
        Func<National, T> national) => this switch
        {
            Recommended r => recommended(r),
            National n => national(n),

            _ => throw new UnreachableException()
        };
}
