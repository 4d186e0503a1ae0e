namespace ZalroNo.Section.DesignCodes.Checks.Copy {

    /// <summary>
    /// User-facing wording about the stirrup cage: the shear rows, the detailing rows that read
    /// the cage, and the notices shown when no cage can be drawn.
    /// </summary>
    public static class StirrupCageStrings {

        /// <summary>
        /// Why a hollow core slab carries no stirrup cage. <see cref="CageDroppedOnHollowCore"/> is
        /// its companion for a slab that already carried a cage.
        /// </summary>
        public const string HollowCoreHostsNoCage =
            "Shear reinforcement is not modelled for hollow core slabs. Shear is verified on the concrete alone.";

        /// <summary>
        /// Why the shear rows of a hollow core slab count no shear reinforcement. EC2 6.2.2(1).
        /// </summary>
        public const string HollowCoreShearRow =
            "Verified on the concrete alone: a hollow core slab carries no shear reinforcement.";

        /// <summary>Why the canvas draws no stirrups once the cage is removed from a hollow core slab.</summary>
        public const string CageDroppedOnHollowCore =
            "Stirrups removed: a hollow core slab carries none.";

        /// <summary>
        /// Why a stirrup that does not fit inside the section is neither drawn nor counted in the
        /// shear resistance.
        /// </summary>
        public const string CageDoesNotFitTheSection = "This stirrup does not fit inside the section, "
            + "so it is not drawn and its area is not counted in the shear resistance. "
            + "Use a smaller bar diameter or a larger section.";

        /// <summary>
        /// What is shown while no longitudinal bars are placed: the cage follows the bars, so it
        /// has nothing to wrap yet.
        /// </summary>
        public const string CageAwaitsBars = "Place longitudinal bars first. "
            + "The cage follows them.";

        /// <summary>
        /// Why a cage around the bars that does not fit inside the outline is neither drawn nor
        /// counted in the shear resistance.
        /// </summary>
        public const string CageDoesNotFitTheOutline = "The cage around the bars does not fit "
            + "inside this outline, so it is not drawn and its area is not counted in the shear "
            + "resistance.";

        /// <summary>The caption of the command that requests a cage following the outline.</summary>
        public const string RequestACageThatFollowsTheOutline = "Request this";

        /// <summary>The subject line of a request for a stirrup cage that follows an imported outline.</summary>
        public const string CageFollowingAnOutlineRequestSubject =
            "Feature request: a stirrup cage that follows an imported outline";

        /// <summary>Why the detailing rows verify no link spacing or ratio while no cage is placed.</summary>
        public const string DetailingHasNoCageToMeasure =
            "No cage is placed, so there is no link spacing or ratio to verify.";

        /// <summary>Why the minimum shear reinforcement counts no links while no cage is placed.</summary>
        public const string DetailingCountsNoLinksWithoutACage =
            "No cage is placed, so no links count toward the minimum shear reinforcement.";

        /// <summary>
        /// Shown when the stirrup diameter is too large for the section.
        /// <see cref="CageDoesNotFitTheSection"/> states the consequence in full.
        /// </summary>
        public const string StirrupDiameterTooLargeForThisSection =
            "Stirrup diameter too large for this section";

        /// <summary>
        /// Why stirrups are refused on a hollow core slab: with cores there is no web to bend a cage
        /// around; without cores the pre-tensioned unit carries no shear links.
        /// </summary>
        public static string AssistantRefusesCage(int coreCount) => coreCount > 0
            ? "Stirrups are not modelled for hollow core slabs: the cores leave no web to bend a cage "
              + "around, so shear is verified on the concrete alone."
            : "Stirrups are not modelled for hollow core slabs: the unit is pre-tensioned and carries no "
              + "shear links, so shear is verified on the concrete alone.";
    }
}
