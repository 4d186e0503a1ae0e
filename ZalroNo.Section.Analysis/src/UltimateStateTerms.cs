using System.Collections.Generic;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Replayable ultimate-state terms used by the flexure reporter.
/// </summary>
public sealed record UltimateStateTerms(
    Angle Theta,
    Length DepthNA,
    Length CompressionFaceLocalY,
    double UltimateStrain,
    UltimatePivot Pivot,
    UltimateConcreteLaw ConcreteLaw,
    IReadOnlyList<UltimateBarTerm> Bars,
    IReadOnlyList<UltimateBondedStrandTerm> BondedStrands,
    IReadOnlyList<UltimateUnbondedStrandTerm> UnbondedStrands,
    UltimateConcreteTerm Concrete,
    bool HasMeshedReinforcement);
