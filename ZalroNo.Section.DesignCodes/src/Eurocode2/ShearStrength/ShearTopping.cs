using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// In-situ concrete topping cast over a unit, so that the units and the topping act
/// together as one member.
/// </summary>
public abstract record ShearTopping
{
    /// <summary>
    /// The private constructor limits the kinds of topping to the two nested records.
    /// </summary>
    private ShearTopping(Length thickness) => Thickness = thickness;

    /// <summary>Thickness of the topping, depth of its top above the unit.</summary>
    public Length Thickness { get; }

    /// <summary>
    /// A topping cast on a hollow-core unit, with no strip width to choose.
    /// </summary>
    public sealed record OnAHollowCoreUnit : ShearTopping
    {
        /// <summary>
        /// A hollow-core unit carries no strip width, so only the thickness is stored.
        /// </summary>
        public OnAHollowCoreUnit(Length thickness) : base(thickness) { }
    }

    /// <summary>
    /// A topping cast on a strip across the slab joint.
    /// </summary>
    public sealed record OnASlabStrip : ShearTopping
    {
        /// <param name="thickness">Thickness of the topping.</param>
        /// <param name="stripWidth">The width of the strip, measured across the joint.</param>
        public OnASlabStrip(Length thickness, Length stripWidth) : base(thickness)
        {
            // The width is measured across the joint.
            StripWidth = stripWidth;
        }

        /// <summary>The width of the strip.</summary>
        public Length StripWidth { get; }
    }
}
