namespace ZalroNo.Section.DomainObjects.Materials.Prestress
{
    /// <summary>
    /// The mode of release of the tendons at the end of the stressing operation.
    /// </summary>
    public enum StrandRelease
    {
        /// <summary>
        /// The mode of release is not stated.
        /// </summary>
        NotStated = 0,

        /// <summary>Gradual release.</summary>
        Gradual = 1,

        /// <summary>Sudden release.</summary>
        Sudden = 2,
    }
}
