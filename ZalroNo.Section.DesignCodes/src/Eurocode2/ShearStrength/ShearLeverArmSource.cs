/*
 * Closed set of lever-arm sources: Solved carries no data, while Defined and Floored each return a
 * copy of a situation's partition whose lever-arm origin is replaced, keeping its depth, area,
 * fibre side, anchorage and flags.
 */
using ZalroNo.DesignCodes;
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength
{
    public abstract record ShearLeverArmSource
    {
        /// <summary>
        /// A private constructor lets only the nested records derive, so the set of sources stays
        /// closed.
        /// </summary>
        private ShearLeverArmSource()
        {
        }

        public sealed record Solved : ShearLeverArmSource;
        public sealed record Defined(string Clause) : ShearLeverArmSource
        {
            public ShearTensilePartition Partition(ShearTensilePartition casePartition)
            {
                // Only a case origin solved from equilibrium adds the chord sentence to the
                // explanation.
                bool axialForce = casePartition.LeverArmOrigin is ShearLeverArmOrigin.SolvedOrigin;
                string why = axialForce
                    ? "Defined as $0.9d$ for shear resistance; the chord " +
                        "force uses the lever arm solved from this " +
                        "combination's equilibrium."
                    : "Defined as $0.9d$ for shear resistance.";
                return casePartition.WithOrigin(
                    new ShearLeverArmOrigin.DefinedOrigin(Clause, why));
            }
        }
        public sealed record Floored : ShearLeverArmSource
        {
            /// <summary>
            /// The case's current origin produces the floored origin itself, given the axial-force
            /// flag.
            /// </summary>
            public ShearTensilePartition Partition(
                ShearTensilePartition casePartition, bool underAxialForce) =>
                casePartition.WithOrigin(
                    casePartition.LeverArmOrigin.Floored(underAxialForce));
        }
    }
}
