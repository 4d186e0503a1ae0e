namespace ZalroNo.Section.WPF.Controls
{
    /// Types of section markers that can be displayed on the preview.
    public enum SectionMarkerType
    {
        /// Origin point at (0, 0) - the reference point for all spacings.
        Origin,

        /// Geometric centroid (center of area) - shown when different from origin.
        Centroid,

        /// Elastic centroid (transformed section centroid) - shown when different from geometric centroid.
        ElasticCentroid,
    }
}
