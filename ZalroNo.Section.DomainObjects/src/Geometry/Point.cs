namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A position as two lengths -- an X, a Y -- not a displacement.
/// </summary>
public record struct Point(UnitsNet.Length X, UnitsNet.Length Y)
{
    /// <summary>
    /// Display text only; equality compares X and Y, not this text.
    /// </summary>
    public override string ToString() => $"({X:0.00}, {Y:0.00})";
}
