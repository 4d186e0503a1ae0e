using System.Diagnostics;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>How a national annex caps the design crack width of a member with bonded prestressing
/// tendons.</summary>
public abstract record PrestressBondedCrackControlScheme
{
    /// <summary>
    /// The private constructor keeps the set of schemes closed to the three nested records, which
    /// is what lets Match cover every case.
    /// </summary>
    private PrestressBondedCrackControlScheme() { }

    public T Match<T>(
        Func<Ec2Table71N, T> ec2Table71N,
        Func<NationalGeneralCrackWidth, T> nationalGeneralCrackWidth,
        Func<NorwegianTableNA71N, T> norwegianTableNA71N)
    {
        // A new scheme needs its own arm here and a new Match parameter; without one it reaches
        // the throw at run time.
        return this switch
        {
            Ec2Table71N e => ec2Table71N(e),
            NationalGeneralCrackWidth n => nationalGeneralCrackWidth(n),
            NorwegianTableNA71N nt => norwegianTableNA71N(nt),
            _ => throw new UnreachableException(),
        };
    }

    /// <summary>The limits of Eurocode 2 Table 7.1N.</summary>
    public sealed record Ec2Table71N : PrestressBondedCrackControlScheme;

    /// <summary>The national annex's general crack-width limit also applies to bonded prestressed
    /// members.</summary>
    public sealed record NationalGeneralCrackWidth : PrestressBondedCrackControlScheme;

    /// <summary>The Norwegian annex's Table NA.7.1N: one crack-width limit for exposure class X0 and
    /// a general crack-width limit. Both are positive.</summary>
    public sealed record NorwegianTableNA71N : PrestressBondedCrackControlScheme
    {
        /// <summary>
        /// hs holds the X0 limit and ht the general limit, matching the constructor's argument
        /// order.
        /// </summary>
        private readonly Length hs;
        private readonly Length ht;

        public NorwegianTableNA71N(Length x0MaxCrackWidth, Length maxCrackWidth)
        {
            hs = Positive(x0MaxCrackWidth, nameof(x0MaxCrackWidth));
            ht = Positive(maxCrackWidth, nameof(maxCrackWidth));
        }

        public Length X0MaxCrackWidth => hs;

        public Length MaxCrackWidth => ht;

        private static Length Positive(Length value, string name)
        {
            // Written as a negation so that a NaN width, which compares false with zero, is
            // rejected too; zero and negative widths are rejected as well.
            if (!(value > Length.Zero))
            {
                throw new ArgumentOutOfRangeException(name, value, "A crack-width limit is a width the crack may reach, so it is positive.");
            }

            return value;
        }
    }
}
