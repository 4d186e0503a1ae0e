using System.Collections.Generic;
using ZalroNo.Section.DomainObjects.LoadCases;
namespace ZalroNo.Section.Core.Services;

/// <summary>
/// One per-load-case marker on a slice panel: the case's position on the current
/// slice and its utilisation. <paramref name="X"/> / <paramref name="Y"/> is the
/// position on the panel; <paramref name="N_kN"/>, <paramref name="Mx_kNm"/> and
/// <paramref name="My_kNm"/> are the case's actions.
/// <paramref name="UtilizationPercent"/> is <see langword="null"/> when the case
/// has no utilisation to show. Pure data: geometry and colour stay on the UI side.
/// </summary>
public sealed record SliceCase(
System.Guid Id,
string Name,
double X,
double Y,
double N_kN,
double Mx_kNm,
double My_kNm,
double? UtilizationPercent,
bool IsSelected,
LimitState LimitState);

/// <summary>
/// The interaction diagrams of one member at one fixed value of the third
/// variable — the shared backend of the Load Case Analysis plots. A slice
/// holds three panels over the same section: Mx-N at a fixed My, My-N at a fixed
/// Mx, and Mx-My at a fixed N.
/// Each panel is a silhouette (a contour per reinforcement zone).
/// </summary>
public sealed record LoadCaseSlice(
IReadOnlyList<IReadOnlyList<InteractionPoint>> MxN,
IReadOnlyList<IReadOnlyList<InteractionPoint>> MyN,
IReadOnlyList<IReadOnlyList<BiaxialPoint>> MxMy,
double SliceMy_kNm,
double SliceMx_kNm,
double SliceN_kN,
IReadOnlyList<SliceCase> MxNCases,
IReadOnlyList<SliceCase> MyNCases,
IReadOnlyList<SliceCase> MxMyCases,
double? SelectedExactRatio,
IReadOnlyList<InteractionPoint> MxNControlPoints,
IReadOnlyList<InteractionPoint> MyNControlPoints,
IReadOnlyList<BiaxialPoint> MxMyControlPoints,
EnvelopeStrainProfileReader? Profiles = null,
string? MxMyAxialCapacityMessage = null,
CapacityPlane<InteractionPoint>? MxNAtCapacity = null,
CapacityPlane<InteractionPoint>? MyNAtCapacity = null,
CapacityPlane<BiaxialPoint>? MxMyAtCapacity = null)
{
    /// <summary>
    /// Outline of the section under moment alone at N = 0;
    /// <see langword="null"/> unless set.
    /// </summary>
    public CrackedOutline? OnceCracked { get; init; }
}
