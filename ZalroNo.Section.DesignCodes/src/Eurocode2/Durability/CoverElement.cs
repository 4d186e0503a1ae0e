namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

using System;

using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

/// <summary>
/// One provided-cover measurement with the geometry needed to convert to a nominal-equivalent value.
/// </summary>
public readonly record struct CoverElement(Length ProvidedCover, Length BarDiameter, CoverBond Bond, string? Label = null)
{
    public Length ProvidedCover { get; init; } = ProvidedCover;

    /// <summary>Bar / bundle / cable diameter; = <c>Bond</c>'s <c>BarDiameter</c> for a reinforcing item.</summary>
    public Length BarDiameter { get; init; } = BarDiameter;

    public string? Label { get; init; } = Label;

    /// <summary>
    /// This runs on positional construction. It checks the primary constructor's Bond against its
    /// BarDiameter, so a Reinforcing bond whose diameter differs from the footprint by more than
    /// 1e-9 mm throws before the value exists.
    /// </summary>
    private readonly CoverBond _bond = OneBar(Bond, BarDiameter);

    private readonly bool _isShearLinks;

    /// <summary>
    /// Millimetres allowed between the walked link cover and the placed cover, to absorb rounding
    /// from evaluating the expression. For example, 35.0000004 against 35 passes, while 35.001
    /// throws.
    /// </summary>
    private const double DerivationTolerance_mm = 1e-6;

    /// <summary>
    /// The bond this surface carries, checked against <see cref="BarDiameter"/> whenever it is set.
    /// </summary>
    public CoverBond Bond
    {
        get => _bond;
        // This checks against BarDiameter as it stands when the init runs. Initializer assignments
        // apply in source order, so a with-expression that changes both must set BarDiameter
        // first.
        init => _bond = OneBar(value, BarDiameter);
    }

    /// <summary>Default-bond convenience: the bar is its own Table 4.2 bond term.</summary>
    public CoverElement(Length providedCover, Length barDiameter, string? label = null)
        : this(providedCover, barDiameter, new CoverBond.Reinforcing(barDiameter), label)
    {
    }

    public bool IsShearLinks
    {
        get => _isShearLinks;
        // False unless a ShearLinks factory sets it. The init accessor is private, so callers
        // cannot mark an element as links through an object initializer.
        private init => _isShearLinks = value;
    }

    /// <summary>
    /// What this surface <i>is</i> — always derived from <see cref="IsShearLinks"/> and <see cref="Bond"/>,
    /// never carried beside them.
    /// </summary>
    public CoverPiece Piece => IsShearLinks ? CoverPiece.Link.Instance : CoverPiece.NotTheLinkCage(Bond);

    /// <summary>
    /// Named factory for the stirrup/single-leg "Link" role.
    /// </summary>
    public static CoverElement ShearLinks(Length providedCover, Length linkDiameter, string? label) =>
        new(providedCover, linkDiameter, label) { IsShearLinks = true };

    /// <summary>
    /// The same cage with <paramref name="cover"/>'s derivation attached, for the engine to check against
    /// its <i>own</i> walk.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="providedCover"/> is not where <paramref name="cover"/>'s walk puts it.
    /// </exception>
    public static CoverElement ShearLinks(Length providedCover, Length linkDiameter, LinkCover cover, string? label)
    {
        // The derivation is built first so a mismatch can be rejected, and this same Expr is then
        // stored. That keeps the displayed walk and the checked cover the same.
        Expr derivation = CoverAdequacyCalculator.LinkCoverDerivation(cover);
        double walked = derivation.Evaluate();
        // The evaluated walk is taken as millimetres and compared with the placed cover in
        // millimetres.
        if (Math.Abs(walked - providedCover.Millimeters) > DerivationTolerance_mm)
        {
            throw new ArgumentException(
                $"The link's cover walks to {walked:0.###} mm, but the cage is placed at {providedCover.Millimeters:0.###} mm: the popup would derive a cover the check does not use.",
                nameof(cover));
        }

        // This goes through the default-bond constructor, so the links carry
        // Reinforcing(linkDiameter), and a non-positive linkDiameter throws there.
        return new CoverElement(providedCover, linkDiameter, label)
        {
            IsShearLinks = true,
            LinkCoverDerivation = derivation,
        };
    }

    /// <summary>
    /// The derivation of a link cage's cover; set only by the <see cref="ShearLinks(Length,Length,LinkCover,string)"/> factory.
    /// </summary>
    public Expr? LinkCoverDerivation { get; private init; }

    /// <summary>
    /// The splitting cover of a prestressing item; set only by <see cref="Splitting"/>.
    /// </summary>
    public CalcValue<Length>? SplittingCover { get; private init; }

    /// <summary>
    /// Bond-lengthened tendon splitting cover. The footprint is separate on purpose: <paramref name="splittingCover" />
    /// is evaluated by its own rule.
    /// </summary>
    public static CoverElement Splitting(
        Length providedCover,
        Length footprint,
        CoverBond.Prestressing bond,
        CalcValue<Length> splittingCover,
        string? label) =>
        new(providedCover, footprint, bond, label) { SplittingCover = splittingCover };

    /// <summary>
    /// No bar, no bond: a cover with nothing on the surface it is measured from
    /// (<see cref="CoverBond.NoBar.Instance"/>), with a footprint of zero.
    /// </summary>
    public static CoverElement NoBar(Length providedCover, string? label = null) =>
        new(providedCover, Length.Zero, CoverBond.NoBar.Instance, label);

    /// <summary>
    /// Checks a bond against the item's footprint: a reinforcing bar's diameter must be the footprint,
    /// and an item with no Table 4.2 bond term has no footprint either.
    /// </summary>
    private static CoverBond OneBar(CoverBond bond, Length barDiameter) =>
        bond switch
        {
            // A Table 4.2 bond term and the footprint it is the bar of are the same bar.
            CoverBond.Reinforcing r when Math.Abs(r.BarDiameter.Millimeters - barDiameter.Millimeters) > 1e-9 =>
                throw new ArgumentException(
                    $"A reinforcing item's Table 4.2 bar diameter ({r.BarDiameter.Millimeters:0.###} mm) " +
                    $"must be the item's own footprint ({barDiameter.Millimeters:0.###} mm) - they are the " +
                    "same bar. Use the (providedCover, barDiameter, label) constructor, which states it once.",
                    nameof(bond)),
            // An item with no Table 4.2 bond term has no footprint either.
            CoverBond.NoBar when Math.Abs(barDiameter.Millimeters) > 1e-9 =>
                throw new ArgumentException(
                    $"An item with no Table 4.2 bond term has no footprint either, but this one is {barDiameter.Millimeters:0.###} mm across. Use {nameof(CoverBond.NoBar)}, or give it the bond " +
                    "identity of the piece it actually is.",
                    nameof(bond)),
            CoverBond.Reinforcing or CoverBond.NoBar or CoverBond.Prestressing => bond,
        };
}
