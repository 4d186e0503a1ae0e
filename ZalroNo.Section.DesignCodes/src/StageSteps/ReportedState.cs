using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps
{
    /// <summary>
    /// The per-stage reported record (<see cref="StageState.Reported"/>).
    /// </summary>
    /// <param name="Plane">
    /// The strain plane per part at this stage.
    /// </param>
    /// <param name="Tendons">
    /// The stage's tendon-layer readout.
    /// </param>
    /// <param name="Distribution">
    /// The reported distribution.
    /// </param>
    /// <param name="Deformation">
    /// The stage's deformation.
    /// </param>
    public sealed record ReportedState(
        StrainPlaneByPart Plane,
        ImmutableArray<TendonLayerState> Tendons,
        CalcExpr Distribution,
        StageDeformation Deformation);
}
