using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>A bonded prestressing strand's section: a length <c>A</c> and its cross-sectional area Aₚ.</summary>
public sealed record FireStrand(Length A, Area A_p);
