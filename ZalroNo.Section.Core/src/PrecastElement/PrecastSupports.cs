using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The two supports a precast member stands on, zeroed at the member's left end.
/// </summary>
public sealed record PrecastSupports
{
    public required PrecastSupport Left { get; init; }

    public required PrecastSupport Right { get; init; }

    /// <summary>The span the end tables are read at: how far the supports are apart.</summary>
    public double Span_m => Right.X_m - Left.X_m;

    /// <summary>
    /// The same supports with the right one carried <paramref name="by_m"/> further along the
    /// member.
    /// </summary>
    /// <remarks>
    /// Every other field of <see cref="Right"/> is whatever it was.
    /// </remarks>
    public PrecastSupports ShiftingRight(double by_m) => this with { Right = Right with { X_m = Right.X_m + by_m } };
}

/// <summary>One support of a precast member, at a point along it.</summary>
public sealed record PrecastSupport
{
    /// <summary>
    /// Measured from the member's left end, so Span_m is Right minus Left: 0.3 and 12.3 give 12.0.
    /// </summary>
    public required double X_m { get; init; }

    public required PrecastBearingLength BearingLength { get; init; }
}

// The two things a support can have said of its bearing. A closed hierarchy rather than a nullable
// field so pattern matching must meet both.
[JsonDerivedType(typeof(Stated), "stated")]
[JsonDerivedType(typeof(Carried), "carried")]
public abstract record PrecastBearingLength
{
    /// <summary>
    /// The private constructor keeps the hierarchy closed: only the nested Stated and Carried can
    /// derive from it.
    /// </summary>
    private PrecastBearingLength()
    {
    }

    /// <summary>A bearing length stated along the member.</summary>
    public sealed record Stated : PrecastBearingLength
    {
        public Stated(double length_m)
        {
            // This refuses NaN and both infinities only. Zero and negative lengths pass this
            // check.
            if (!double.IsFinite(length_m))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(length_m), length_m, "A bearing length is a finite length.");
            }
            Length_m = length_m;
        }

        public double Length_m { get; }
    }

    /// <summary>
    /// Carried by the stage behind this one.
    /// </summary>
    public sealed record Carried : PrecastBearingLength;
}
