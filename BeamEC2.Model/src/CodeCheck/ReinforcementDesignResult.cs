/*
 * Bundles the outcome of a beam reinforcement design. The longitudinal and shear option lists are
 * each wrapped in a FluentResults Result, so each can fail on its own, and an optional deflection
 * warning is included. All values are fixed at construction.
 */
using FluentResults;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using System.Collections.Generic;

namespace BeamEC2.Model.CodeCheck;

public class ReinforcementDesignResult
{
    public ReinforcementDesignResult(Result<List<LongitudinalReinforcementOption>> longitudinalReinforcementCalculation, Result<List<ShearReinforcementOption>> shearReinforcementOCalculation, string? deflectionWarning = null)
    {
        LongitudinalReinforcementCalculation = longitudinalReinforcementCalculation;
        ShearReinforcementCalculation = shearReinforcementOCalculation;
        DeflectionWarning = deflectionWarning;
    }

    public Result<List<LongitudinalReinforcementOption>> LongitudinalReinforcementCalculation { get; }
    public Result<List<ShearReinforcementOption>> ShearReinforcementCalculation { get; }
    /// <summary>
    /// Null unless the caller passed a warning.
    /// </summary>
    public string? DeflectionWarning { get; }
}
