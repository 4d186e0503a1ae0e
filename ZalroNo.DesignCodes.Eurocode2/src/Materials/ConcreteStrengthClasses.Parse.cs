namespace ZalroNo.DesignCodes.Eurocode2.Materials;

public static partial class ConcreteStrengthClasses
{
    /// <summary>
    /// The class whose <see cref="Name"/> is <paramref name="name"/> exactly, e.g. "C30/37".
    /// </summary>
    public static bool TryParse(string? name, out ConcreteStrengthClass strengthClass)
    {
        foreach (var candidate in Enum.GetValues<ConcreteStrengthClass>())
        {
            if (string.Equals(candidate.Name(), name, StringComparison.Ordinal))
            {
                strengthClass = candidate;
                return true;
            }
        }

        strengthClass = default;
        return false;
    }
}
