using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// The curvature a surplus is carried with. Failures are expected in ordinary input and
/// carry their reason rather than throwing.
/// </summary>
public abstract record SurplusCurvature
{
    /// <summary>
    /// Private, so only the two nested records can derive, and every outcome is either Computed or
    /// Failed.
    /// </summary>
    private SurplusCurvature()
    {
    }

    public sealed record Computed(CalcValue<UnitsNet.ReciprocalLength> Curvature) : SurplusCurvature;

    public sealed record Failed(string Reason) : SurplusCurvature;
}
