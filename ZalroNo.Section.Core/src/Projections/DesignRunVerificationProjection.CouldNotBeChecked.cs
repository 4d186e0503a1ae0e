using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

public static partial class DesignRunVerificationProjection
{
    /// <summary>
    /// Whether an activated check could not be carried out at all (the run could not compute it, e.g. the
    /// section was refused or a material read does not exist). Such a check counts as a failure of the run:
    /// it is reported as failing, never as a caveat on a pass.
    /// </summary>
    public static bool CouldNotBeChecked(IGoverningCandidate row) =>
        row.IsActivated && row.Status is DesignCheckStatus.NotCalculated;
}
