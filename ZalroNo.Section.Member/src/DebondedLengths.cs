using System.Text.Json.Serialization;

namespace ZalroNo.Section.Member;

/// <summary>A bar's debonded length at each member end, metres: a debonded end's
/// bond starts at the debonded length instead of the member's end
/// (<see cref="CutBlocks.BondedLength_m"/>). Zero at both ends — the default — is
/// a bar bonded to the member's ends.</summary>
public readonly record struct DebondedLengths : System.IEquatable<DebondedLengths>
{
    /// <exception cref="System.ArgumentOutOfRangeException"/>
    [JsonConstructor]
    public DebondedLengths(double left_m, double right_m)
    {
        // NaN fails every comparison, so finiteness is tested explicitly. Zero is allowed and
        // means the bar is bonded to that end.
        if (!double.IsFinite(left_m) || left_m < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(left_m));
        }

        // Each end is checked alone. If the two lengths together exceed the member, IsBondedAt is
        // false everywhere, and BondedLength_m returns only 0 or null.
        if (!double.IsFinite(right_m) || right_m < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(right_m));
        }

        Left_m = left_m;
        Right_m = right_m;
    }

    /// <summary>The length of a bar's leftward end the bar carries no bond over,
    /// metres.</summary>
    public double Left_m { get; }

    /// <summary>The length of a bar's rightward end the bar carries no bond
    /// over, metres.</summary>
    public double Right_m { get; }

    /// <summary>Whether either end is debonded.</summary>
    [JsonIgnore]
    public bool HasDebonding => Left_m > 0 || Right_m > 0;

    /// <summary>Whether a bar at an along-X position bonds — the member's own
    /// extent less each end's debonded length.</summary>
    public bool IsBondedAt(double x_m, double length_m)
        => x_m >= Left_m && x_m <= length_m - Right_m;
}
