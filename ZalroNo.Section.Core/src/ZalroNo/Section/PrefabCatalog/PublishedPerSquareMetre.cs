using System;

namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// A per-area figure as its publisher printed it — the figure is the
    /// publisher's own, never recomputed, and the unit it was printed in
    /// is part of the figure.
    ///
    /// <para>A sum type so that kilogram and kilonewton figures are never
    /// mixed up: each case carries its own unit and its own
    /// <see cref="HalfLastPrintedDigit"/>.</para>
    ///
    /// <para><c>Match</c> is written out by hand: two cases, two
    /// branches, no new dependency.</para>
    /// </summary>
    public abstract record PublishedPerSquareMetre
    {
        /// <summary>
        /// Only the two nested records can derive, so Match always reaches exactly one branch.
        /// </summary>
        private PublishedPerSquareMetre() { }

        public abstract TResult Match<TResult>(
            Func<InKilograms, TResult> inKilograms,
            Func<InKilonewtons, TResult> inKilonewtons);

        /// <summary>
        /// The figure is in its case's own unit, so comparing Figure across cases without Match
        /// mixes kilograms with kilonewtons.
        /// </summary>
        public abstract double Figure { get; }

        /// <summary>
        /// This is the rounding half-width of the printed figure. A kilonewton figure of 3.45
        /// stands for anything from 3.445 to 3.455, and a kilogram figure of 345 stands for
        /// anything from 344.5 to 345.5.
        /// </summary>
        public abstract double HalfLastPrintedDigit { get; }

        /// <summary>
        /// Record equality includes the runtime type, so InKilograms(5) never equals
        /// InKilonewtons(5).
        /// </summary>
        public sealed record InKilograms(double PerSquareMetre_kg) : PublishedPerSquareMetre
        {
            public override TResult Match<TResult>(
                Func<InKilograms, TResult> inKilograms,
                Func<InKilonewtons, TResult> inKilonewtons)
                => inKilograms(this);

            public override double Figure => PerSquareMetre_kg;

            /// <remarks>
            /// Half of the last printed digit of a kilogram-per-square-metre
            /// figure.
            /// </remarks>
            public override double HalfLastPrintedDigit => 0.5;
        }

        public sealed record InKilonewtons(double PerSquareMetre_kN) : PublishedPerSquareMetre
        {
            public override TResult Match<TResult>(
                Func<InKilograms, TResult> inKilograms,
                Func<InKilonewtons, TResult> inKilonewtons)
                => inKilonewtons(this);

            public override double Figure => PerSquareMetre_kN;

            /// <remarks>
            /// Half of the last printed digit of a
            /// kilonewton-per-square-metre figure.
            /// </remarks>
            public override double HalfLastPrintedDigit => 0.005;
        }
    }
}
