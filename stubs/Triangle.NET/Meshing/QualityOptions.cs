// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Meshing;

/// <summary>Bounds a refined mesh must meet; a bound of zero or less is not applied.</summary>
public class QualityOptions
{
    /// <summary>The largest area a triangle may have.</summary>
    public double MaximumArea { get; set; }

    /// <summary>The smallest angle a triangle should have, in degrees.</summary>
    public double MinimumAngle { get; set; }
}
