using ReactiveUI;

namespace BeamEC2.Core.Domain;

/// <summary>
/// Interface for load case combinations that can be included in various design checks.
/// </summary>
public interface ILoadCaseCombination : IReactiveObject, IDomainObject
{
    /// <summary>
    /// Each flag selects which design checks include this combination.
    /// </summary>
    Guid Id { get; }
    string? Name { get; set; }
    bool CalculateULS { get; }
    bool CalculateACC { get; }
    bool CalculateSLSCrackWidth { get; }
    bool CalculateSLSDeflection { get; }
}
