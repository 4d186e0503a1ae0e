/*
 * Pairs one load, by id and name, with its action and factor.
 */
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.State;

public record FactorEntry(
    Guid LoadId,
    string LoadName,
    LoadAction Action,
    double Factor,
    bool IsInferior);
