using System;

namespace ZalroNo.Section.Core.Models.Design
{
    /// <summary>
    /// What the geometry block states for one axis: a stated restriction, no range,
    /// or a minimum of zero or below.
    /// </summary>
    public abstract record GeometryAxisEntry
    {
        /// <summary>
        /// Private, so only the three nested cases exist; Match is therefore exhaustive, and
        /// callers must supply a handler for each.
        /// </summary>
        private GeometryAxisEntry()
        {
        }

        /// <summary>
        /// Dispatches on the case.
        /// </summary>
        public abstract TResult Match<TResult>(
            Func<GeometryAxisRestriction, TResult> stated,
            Func<TResult> noRange,
            Func<TResult> nonPositiveMinimum);

        /// <summary>
        /// Record equality compares Restriction, so two Stated entries are equal when their
        /// restrictions compare equal.
        /// </summary>
        public sealed record Stated(GeometryAxisRestriction Restriction) : GeometryAxisEntry
        {
            /// <summary>
            /// Only this case passes data to its handler; the other two call theirs with no
            /// arguments.
            /// </summary>
            public override TResult Match<TResult>(
                Func<GeometryAxisRestriction, TResult> stated,
                Func<TResult> noRange,
                Func<TResult> nonPositiveMinimum)
                => stated(Restriction);
        }

        /// <summary>
        /// The block carried no range on this axis.
        /// </summary>
        public sealed record NoRange : GeometryAxisEntry
        {
            public override TResult Match<TResult>(
                Func<GeometryAxisRestriction, TResult> stated,
                Func<TResult> noRange,
                Func<TResult> nonPositiveMinimum)
                => noRange();
        }

        /// <summary>
        /// A minimum of zero or below. Carries no number, so nothing downstream can
        /// pretend one.
        /// </summary>
        public sealed record NonPositiveMinimum : GeometryAxisEntry
        {
            public override TResult Match<TResult>(
                Func<GeometryAxisRestriction, TResult> stated,
                Func<TResult> noRange,
                Func<TResult> nonPositiveMinimum)
                => nonPositiveMinimum();
        }
    }
}
