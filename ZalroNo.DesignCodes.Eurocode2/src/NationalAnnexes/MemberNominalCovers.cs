using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>The nominal covers to the reinforcing bars and to the prestressing steel of a member.</summary>
/// <remarks>Either may be absent, on a member with no steel of the kind, but not both.</remarks>
public sealed record MemberNominalCovers
{
    public MemberNominalCovers(Length? reinforcing, Length? prestressing)
    {
        // At least one cover must be given, because the factor needs a nominal cover to divide.
        if (reinforcing is null && prestressing is null)
            throw new ArgumentException("A member with no steel has no cover to scale a crack width by.");
        Reinforcing = Positive(reinforcing, nameof(reinforcing));
        Prestressing = Positive(prestressing, nameof(prestressing));
    }

    public Length? Reinforcing { get; }
    public Length? Prestressing { get; }

    private static Length? Positive(Length? value, string name)
    {
        // An absent cover passes through unchanged; a given one that is zero or negative is
        // rejected.
        if (value is { } given && !(given > Length.Zero))
            throw new ArgumentOutOfRangeException(name, value,
                "A provided cover is a positive depth of concrete.");
        return value;
    }
}
