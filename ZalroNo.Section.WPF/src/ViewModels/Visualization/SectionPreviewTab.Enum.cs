namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    /// The central preview's selectable content tabs.
    internal enum SectionPreviewTab
    {
        /// <summary>
        /// Section is the first member, so it is the default tab value.
        /// </summary>
        Section,
        Mesh,
        Compression,
        StrainForce,
    }
}
