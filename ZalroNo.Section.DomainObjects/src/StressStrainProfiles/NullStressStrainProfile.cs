namespace ZalroNo.Section.DomainObjects.StressStrainProfiles
{
    /// <summary>
    /// A profile used where no verification is asked — a placeholder section, or an
    /// optimiser's first guess — so that the <c>AnalyzeAt*</c> calculations can be
    /// run without supplying a design strength.
    /// </summary>
    public partial class NullStressStrainProfile : StressStrainProfile
    {
        /// <summary>
        /// Every read builds a new instance, so two reads never give the same reference.
        /// </summary>
        public static NullStressStrainProfile Instance =>
            new NullStressStrainProfile();
    }
}
