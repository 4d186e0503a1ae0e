using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>A bending utilization read for one set of actions along a load path.</summary>
public interface IBendingScan
{
    BendingScanReading Scan(UlsDesignActions actions, UlsLoadPath loadPath, bool sectionHasCoupledBendingAxes);
}
