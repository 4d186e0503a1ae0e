using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// The pure-bending resistance of a section: M_Rd, the neutral axis depth it is reached at, the largest
/// concrete and reinforcement stress magnitudes there, and a note (the error message when the solve failed).
/// </summary>
public sealed record UltimateDesignResult(
    Torque M_Rd,
    Length NeutralAxisDepth,
    Pressure MaxConcreteStress,
    Pressure MaxReinforcementStress,
    string Note);
