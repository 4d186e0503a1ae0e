using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;

namespace ZalroNo.Section.Core.Validation;

/// <summary>Insets a member outline to its minimum cover line with one buffer.</summary>
public static class ConcreteInset
{
    private const double MmPerM = 1000d;

    // 32 segments per quadrant for the rounded corners of the inset line.
    static readonly BufferParameters Parameters = new(32);

    /// <summary>The area the member's bars stand in (null when the inset leaves nothing); voids
    /// of a hollow core are outline holes and are inset as well.</summary>
    public static Geometry? Inward(Geometry grossOutline, double inset_mm)
    {
        if (grossOutline.IsEmpty) return null;
        // Zero or less returns the outline itself, unbuffered.
        if (inset_mm <= 0d) return grossOutline;

        // A negative buffer shrinks the shell and widens its holes; cover goes to metres, so 30 mm
        // insets by 0.03.
        var inner = grossOutline.Buffer(-inset_mm / MmPerM, Parameters);
        return inner.IsEmpty ? null : inner;
    }
}
