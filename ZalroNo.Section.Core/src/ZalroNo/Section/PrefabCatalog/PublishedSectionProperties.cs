using System.Linq;

namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// All lengths are in millimetres, so figures published in centimetres need scaling. For
    /// example, 1 cm⁴ is 10,000 mm⁴ and 1 cm² is 100 mm².
    /// </summary>
    public sealed record PublishedSectionProperties
    {
        /// <summary>Cross-section area of the concrete, A_c, in mm².</summary>
        public required double Area_mm2 { get; init; }

        /// <summary>
        /// Second moment of area of the concrete section, I_c, in mm⁴.
        /// </summary>
        public required double SecondMomentOfArea_mm4 { get; init; }

        /// <summary>
        /// Second moment of area about the other centroidal axis, I_y,
        /// in mm⁴.
        /// </summary>
        public required double SecondMomentAboutY_mm4 { get; init; }

        /// <summary>
        /// Distance from the soffit to the centroid, in mm.
        /// </summary>
        public required double CentroidFromBottom_mm { get; init; }
    }
}
