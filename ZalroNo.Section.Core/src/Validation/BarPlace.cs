namespace ZalroNo.Section.Core.Validation;

/// <summary>Where a bar lies in a section.</summary>
public abstract record BarPlace
{
    /// <summary>
    /// Private, so only the records nested here can derive from it, and every BarPlace is one of
    /// these five places; each passes its own X and Y up.
    /// </summary>
    BarPlace(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }

    /// <summary>A bar at its cover.</summary>
    public sealed record WithItsCover(double X, double Y) : BarPlace(X, Y);

    /// <summary>A bar closer to a hole than to its cover line.</summary>
    /// <param name="ClearToHole_mm">The clear run from the bar to the hole.</param>
    public sealed record CloserToAHole(double X, double Y, double ClearToHole_mm) : BarPlace(X, Y);

    /// <summary>A bar within a distance-to-hole minimum, standing <paramref name="Clear_mm"/>
    /// clear of the hole.</summary>
    public sealed record UnderTheCheckMinimum(double X, double Y, double Clear_mm) : BarPlace(X, Y);

    /// <summary>A bar standing at its distance-to-hole minimum.</summary>
    public sealed record AtTheCheckMinimum(double X, double Y) : BarPlace(X, Y);

    /// <summary>A bar under its cover.</summary>
    public sealed record UnderTheCover(double X, double Y) : BarPlace(X, Y);
}
