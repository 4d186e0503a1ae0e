using System.Linq;

namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// Only the material and final-stage pairs are compared; the storage pair is kept but never
    /// checked against either. Agreement is computed on each read, so a with-expression that
    /// replaces a premise cannot leave it stale.
    /// </summary>
    public sealed record PublishedCapacityPremises
    {
        /// <summary>
        /// Creep and shrinkage as the <i>material</i> profile states them.
        /// Required, never defaulted.
        /// </summary>
        public required CreepAndShrinkagePremise StatedForTheMaterial { get; init; }

        /// <summary>
        /// Creep and shrinkage as the <i>storage</i> case assumes them.
        /// These can differ from the material pair.
        /// </summary>
        public required CreepAndShrinkagePremise StatedForStorage { get; init; }

        /// <summary>
        /// Creep and shrinkage as the premises for the final stage state
        /// them, which are not always the same as the material's.
        /// Required, so that <see cref="TheMaterialAndFinalStagePairsAgree"/>
        /// is derived from the premises rather than looked up.
        /// </summary>
        public required CreepAndShrinkagePremise StatedForTheFinalStage { get; init; }

        /// <summary>
        /// The catalog's statement of what, if anything, it found wrong
        /// with the creep and shrinkage the computation inherits.
        /// Required, never defaulted: each product states it explicitly.
        /// </summary>
        public required string Contradiction { get; init; }

        /// <summary>
        /// Whether the <see cref="StatedForTheFinalStage"/> premise carries
        /// the same figures as the material premise. Derived through
        /// <see cref="CreepAndShrinkagePremise.SameFiguresAs"/>, not asserted.
        /// </summary>
        public bool TheMaterialAndFinalStagePairsAgree
            => StatedForTheMaterial.SameFiguresAs(StatedForTheFinalStage);
    }
}
