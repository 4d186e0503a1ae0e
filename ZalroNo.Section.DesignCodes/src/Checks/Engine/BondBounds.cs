namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// A <see cref="SectionBond.Within"/> plus its lower and upper bounds.
/// </summary>
public sealed record BondBounds(
    SectionBond.Within Within,
    SectionCheckInput Lower,
    SectionCheckInput Upper);
