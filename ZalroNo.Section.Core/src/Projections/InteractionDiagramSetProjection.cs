using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Which interaction diagrams a report wants for a set: a diagram in a direction that no case
/// acts about has nothing to say, so it is never computed for the diagram nor drawn in the report.
/// </summary>
public static class InteractionDiagramSetProjection
{
    public static InteractionDiagramSet Compute(IReadOnlyList<LoadCombinationState> ulsCases)
    {
        // With no ULS cases nothing rules a direction out, so both diagrams are kept.
        if (ulsCases.Count == 0)
        {
            return InteractionDiagramSet.Biaxial;
        }

        bool bendsAboutX = ulsCases.Any(c => ForceRegime.Bends(c.Mx_kNm));
        bool bendsAboutY = ulsCases.Any(c => ForceRegime.Bends(c.My_kNm));

        // When no case bends about either axis the Mx diagram is still returned, so this never
        // yields a set with no diagram.
        return (bendsAboutX, bendsAboutY) switch
        {
            (true, true) => InteractionDiagramSet.Biaxial,
            (true, false) => InteractionDiagramSet.MxOnly,
            (false, true) => InteractionDiagramSet.MyOnly,
            _ => InteractionDiagramSet.MxOnly,
        };
    }
}
