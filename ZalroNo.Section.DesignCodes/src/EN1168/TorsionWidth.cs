/*
 * Represents a torsion width as one of exactly two cases, each holding a Length.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public abstract record TorsionWidth
{
    /// <summary>
    /// Because this constructor is private, only the two nested records can derive from this type.
    /// </summary>
    private TorsionWidth()
    {
    }

    public abstract Length Width { get; }

    public sealed record OfTheUnit(Length Width) : TorsionWidth()
    {
        public override Length Width { get; } = Width;
    }

    public sealed record OfTheClosedCells(Length Width) : TorsionWidth()
    {
        public override Length Width { get; } = Width;
    }
}
