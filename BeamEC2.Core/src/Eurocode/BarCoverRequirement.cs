/*
 * Carries the required edge distance, cover and stirrup diameter, and flags when the stirrup
 * governs.
 */
using UnitsNet;

namespace BeamEC2.Core.Eurocode;

public readonly record struct BarCoverRequirement(
    Length RequiredDistanceToEdge,
    Length RequiredCover,
    Length StirrupDiameter,
    bool StirrupGoverns);
