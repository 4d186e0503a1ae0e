namespace ZalroNo.Section.Member;

/// <summary>
/// One end a flange panel's cantilever leaf is measured at, given by its position
/// along the member's X and the moment there.
/// </summary>
/// <param name="X_m">the end's position along the member, metres.</param>
/// <param name="M_kNm">the leaf's moment at this end, kN·m.</param>
/// <param name="ZeroAtTheAxisHere">whether the bar's own axis lies on this end's
/// side of a cut block.</param>
/// <param name="ZeroAtTheAxisThere">whether a cut sits on the bar's axis at the
/// leaf's far end.</param>
public readonly record struct FlangePanelEnd(
    double X_m,
    double M_kNm,
    bool ZeroAtTheAxisHere,
    bool ZeroAtTheAxisThere);
