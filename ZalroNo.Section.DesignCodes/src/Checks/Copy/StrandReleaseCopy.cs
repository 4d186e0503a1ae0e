using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.DesignCodes.Checks.Copy {

    /// <summary>
    /// User-facing wording of the strand release setting that chooses Eq. 8.16's <c>α₁</c>
    /// (EC2 8.10.2.2): gradual release, sudden release, or both checked.
    /// </summary>
    public static class StrandReleaseCopy {

        /// <summary>The label of the setting that checks both release modes.</summary>
        public const string BothChecked = "Both checked";

        /// <summary>
        /// The segment suffix for <see cref="StrandRelease.NotStated"/>.
        /// </summary>
        public const string Both = "Both";

        /// <summary>Gradual release, <c>α₁ = 1.0</c>.</summary>
        public const string Gradual = "Gradual";

        /// <summary>Sudden release, <c>α₁ = 1.25</c>.</summary>
        public const string Sudden = "Sudden";

        /// <summary>
        /// The lower-bound transmission length under both checked: gradual release,
        /// <c>α₁ = 1.0</c> (EC2 Eq. 8.16).
        /// </summary>
        public const string BothCheckedLowerBound =
            "Both checked: $l_{\\mathrm{pt1}}$ takes gradual release, $\\alpha_1 = 1.0$.";

        /// <summary>The upper-bound half of <see cref="BothCheckedLowerBound"/>.</summary>
        public const string BothCheckedUpperBound =
            "Both checked: $l_{\\mathrm{pt2}}$ takes sudden release, $\\alpha_1 = 1.25$.";

        /// <summary>Both halves of the both-checked note in one sentence.</summary>
        public const string BothCheckedNote =
            "Both checked: $l_{\\mathrm{pt1}}$ takes gradual release, $\\alpha_1 = 1.0$, and "
            + "$l_{\\mathrm{pt2}}$ sudden release, $\\alpha_1 = 1.25$ (EN 1992-1-1 Eq. 8.16).";

        /// <summary>
        /// The label of a release setting. <see cref="Segment"/> uses <see cref="Both"/> in place
        /// of <see cref="BothChecked"/>.
        /// </summary>
        public static string Label(StrandRelease release) => release switch {
            StrandRelease.NotStated => BothChecked,
            StrandRelease.Gradual => Gradual,
            StrandRelease.Sudden => Sudden,
        };

        /// <summary>The segment suffix of a row that names a strand; <see cref="Both"/> under <see cref="StrandRelease.NotStated"/>.</summary>
        public static string Segment(StrandRelease release) =>
            release == StrandRelease.NotStated ? Both : Label(release);
    }
}
