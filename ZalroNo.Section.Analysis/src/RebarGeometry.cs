using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public readonly record struct RebarGeometry(CPGeom Geom, Steel Material)
{
        /// <summary>
        /// Area, centroid and points read straight through to Geom; Diameter comes from Area alone,
        /// as a circle-equivalent value.
        /// </summary>
        public Area Area => Geom.Area;

        public Point Centroid => Geom.Centroid;

        public List<Point> Points => Geom.Points;

        /// <summary>
        /// Diameter of the equivalent circular bar.
        /// </summary>
        public Length Diameter => DiameterOf(Area);

        /// <summary>
        /// Equivalent-circle diameter of a bar of the given area.
        /// </summary>
        public static Length DiameterOf(Area barArea) => EquivalentDiameter.Of(barArea);
}
