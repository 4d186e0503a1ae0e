using ZalroNo.Section.DomainObjects.Extensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2
{
    /// <summary>
    /// Whether a section is read as cracked or uncracked on the EC2 code path, with the annotation text that
    /// justifies the reading.
    /// </summary>
    public abstract record CrackedUncrackedRegime
    {
        /// <summary>
        /// The cracked reading the Eq. 6.31 gate uses for every uncracked leaf.
        /// </summary>
        public static readonly Cracked Eq631Gate = new(
            "Eq. 6.31 takes $V_{Rd,c}$ from Eq. 6.2 and $T_{Rd,c}$ at $\\tau_{t,i} = f_{ctd}$ whatever the shear regime, " +
            "EC2 6.3.2(5).");

        /// <summary>
        /// The private constructor keeps Cracked and Uncracked as the only two forms.
        /// </summary>
        private CrackedUncrackedRegime()
        {
        }

        /// <summary>
        /// A cracked reading with its justification.
        /// </summary>
        public sealed record Cracked(string Justification) : CrackedUncrackedRegime
        {
            public override string AnnotationText => Justification;

            public override bool IsCracked => true;
        }

        /// <summary>
        /// An uncracked reading with its reason.
        /// </summary>
        public sealed record Uncracked(string Reason) : CrackedUncrackedRegime
        {
            public override string AnnotationText => Reason;

            public override bool IsCracked => false;
        }

        public abstract string AnnotationText { get; }

        public abstract bool IsCracked { get; }

        /// <summary>
        /// The Eq. 6.31 gate's map: a cracked leaf is kept, an uncracked leaf becomes <see cref="Eq631Gate"/>.
        /// </summary>
        /// <returns>This leaf, or <see cref="Eq631Gate"/> when uncracked.</returns>
        public CrackedUncrackedRegime ForTheEq631Gate()
        {
            // Every uncracked leaf maps to the one shared Eq631Gate instance, and its reason is
            // replaced by that fixed text. A cracked leaf keeps its own justification.
            if (!IsCracked)
            {
                return Eq631Gate;
            }

            return this;
        }
    }
}
