/*
 * Maps a load case to its pair of load factors under a rule identified by a type string.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.LoadCombination;

namespace BeamEC2.Core.Interfaces;

public interface ILoadFactorRule
{
    string LoadFactorRuleType { get; }

    LoadFactorPair GetLoadFactorPair(LoadCase loadCase);
}
