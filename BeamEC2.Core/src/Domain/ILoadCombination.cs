namespace BeamEC2.Core.Domain;

/// <summary>
/// A load combination or envelope that a national annex generates and the model keeps.
/// </summary>
public interface ILoadCombination : ILoadCaseCombination;
