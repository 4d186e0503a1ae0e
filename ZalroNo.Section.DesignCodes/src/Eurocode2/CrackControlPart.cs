using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// A single crack-control parameter set: effective area, distribution form, and characteristic dimension.
/// </summary>
/// <param name="Act">Effective area of the tensile zone around this reinforcement group (EN 1992-1-1 §7.3.2 (3)).</param>
/// <param name="Form">Distribution form: web or flange.</param>
/// <param name="GoverningDimension">Characteristic dimension of the part.</param>
public sealed record CrackControlPart(Area Act, CrackControlKcForm Form, Length GoverningDimension);

/// <summary>
/// Horizontal strip with a distinct effective area and distribution form.
/// </summary>
public readonly record struct CrackControlBand(
    Length Lower, Length Upper, Length Width, bool IsFlange = false);
