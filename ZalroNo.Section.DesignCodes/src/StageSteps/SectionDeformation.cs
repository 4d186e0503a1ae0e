/*
 * Pairs a section's cause-split curvature with its centroid strain and an optional slab-centroid
 * strain expression.
 */
using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed record SectionDeformation(
    CurvatureByCause Curvature,
    double CentroidStrain) {

    public CalcExpr? StrainAtSlabCentroid { get; init; }
}
