/*
 * Pairs a strand's geometry with its strand steel, passing area, centroid and points straight
 * through from the geometry.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public readonly record struct StrandGeometry(CPGeom Geom, SteelStrand Material)
{
        public Area Area => Geom.Area;

        public Point Centroid => Geom.Centroid;

        public List<Point> Points => Geom.Points;
}
