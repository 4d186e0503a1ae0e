using LinkCoverSetting = ZalroNo.Section.Core.State.LinkCoverSetting;
using StirrupLegs = ZalroNo.Section.Core.Visualization.StirrupLegs;

namespace ZalroNo.Section.Core.Models;

/// <summary>
/// Per-stirrup display parameters.
/// </summary>
public sealed record StirrupDisplayData(
    bool IsEnabled,
    double Diameter,
    StirrupLegs Legs,
    double BendDiameter,
    LinkCoverSetting Cover,
    double RequiredLinkCoverMm);
