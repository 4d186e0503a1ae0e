/*
 * Holds one layer of reinforcing bars as an immutable value, optionally tied to a group, and
 * derives the layer's steel area from its bar count, diameter and bond factor.
 */
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Domain.Geometry;

public readonly record struct ReinforcementLayer
(
    double NumberOfBars,
    Length Diameter,
    Length DistanceToEdge,
    Calculation<double> BondFactor,
    Calculation<Length>? XCoordCalc = default,
    Calculation<Length>? X0Calc = default,
    Calculation<Length>? X1Calc = default,
    Calculation<Length>? BondLengthCalc = default,
    bool IsLeftBondControlling = true,
    Guid? GroupId = default
)
{
    /// <summary>
    /// Area is n·k·πd²/4, rounded to whole square millimetres; for example, 3 bars of 12 mm with a
    /// bond factor of 1.0 give 339.29 mm², which is stored as 339 mm².
    /// </summary>
    public Area Area => MathNet.Numerics.Precision.Round((NumberOfBars * BondFactor.Result * Math.PI * Diameter * Diameter / 4.0).SquareMillimeters, 0)
        .SquareMillimeters();
};
