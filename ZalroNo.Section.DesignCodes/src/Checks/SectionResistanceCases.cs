using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The LC rows a Section-project region check runs against.</summary>
public static class SectionResistanceCases
{
    /// <summary>Narrows a case set to the ULS LC rows.</summary>
    /// <typeparam name="TCase">The retained design-case type.</typeparam>
    /// <param name="cases">The region LC set.</param>
    public static IReadOnlyList<TCase> Of<TCase>(IEnumerable<TCase> cases) where TCase : IDesignCase
    {
        List<TCase> persisted = [];
        // Enumerates the source once into a new list and keeps its order. A set with no ULS case
        // gives an empty list, not null.
        persisted.AddRange(cases.Where(lc => lc.LimitState is LimitState.ULS));
        return persisted;
    }
}
