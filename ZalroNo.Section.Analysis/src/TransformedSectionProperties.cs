using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Holds the results of a transformed section calculation.
/// </summary>
public readonly record struct TransformedSectionProperties(
        Area Area,
        Volume S_x,
        AreaMomentOfInertia I_xx,
        Volume W_top,
        Volume W_bottom);
