using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Loads;

/// <summary>
/// What the pipeline knows at this step — concrete, section geometry — as the ForceRegime's
/// basis. The reinforcement does not enter: the basis is taken over the section area alone.
/// </summary>
public static class ForceRegimeBasisOf
{
    public static ForceRegimeBasis For(Eurocode2DesignCode designCode, ConcreteGrade grade, GeometryState geometry)
        => ForceRegimeBasis.OverArea(designCode, grade, geometry.Area_mm2);

    /// <summary>
    /// Creates a fresh design code from the state's selection on every call. Any reinforcement in
    /// the state is ignored, matching the area-only basis.
    /// </summary>
    public static ForceRegimeBasis For(ApplicationState state)
        => For(state.DesignCode.CreateDesignCode(), state.Concrete.Grade, state.Geometry);
}
