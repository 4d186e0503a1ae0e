namespace ZalroNo.Section.Cad;

/// <summary>
/// A distance unit a drawing can be drawn in, together with how many millimetres one of its units is.
/// </summary>
public sealed record CadUnit
{
    /// <summary>
    /// The constructor is private, so the six static units are the only instances. Record equality
    /// compares name and factor.
    /// </summary>
    private CadUnit(string name, double millimetresPerUnit)
    {
        Name = name;
        MillimetresPerUnit = millimetresPerUnit;
    }

    public string Name { get; }

    public double MillimetresPerUnit { get; }

    public override string ToString() => Name;

    public static CadUnit Millimetres { get; } = new("millimetres", 1.0);
    public static CadUnit Centimetres { get; } = new("centimetres", 10.0);
    public static CadUnit Decimetres { get; } = new("decimetres", 100.0);
    public static CadUnit Metres { get; } = new("metres", 1000.0);

    // 1 international inch = 25.4 mm and 1 international foot = 304.8 mm are exact by definition.
    public static CadUnit Inches { get; } = new("inches", 25.4);
    public static CadUnit Feet { get; } = new("feet", 304.8);
}
