using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A single solved point on the M-N interaction envelope, carrying the full
/// section state for use in Section 08 strength reduction and Section 10 design loops.
///
/// This is the primary input to Section 08 (Strength Reduction Factor) — the
/// reinforcement strain state at failure is required to interpolate φ per Table 3.4.
/// </summary>
public sealed record SolvedEnvelopePoint(

    /// <summary>
    /// Simultaneous N* at failure [kN] and M* at failure [kN·m].
    /// The primary independent variables on the interaction curve.
    /// </summary>
    UltimateBendingResults Forces,

    /// <summary>Neutral axis angle at this point [rad].
    /// </summary>
    Angle Theta,

    /// <summary>
    /// Concrete strain at the extreme compression fibre [dimensionless].
    /// εcu = 0.003 for pure compression control;
    /// εu_max = 0.0025 + εsu/18 ≤ 0.003 for flexure control (cl 8.1.4), within 0.003/(0.003 + εsy) — 8.1.5 minimum crushing strain.
    /// </summary>
    double ConcreteStrainAtExtremeFibre,

    /// <summary>
    /// The reinforcement element carrying the most tensile force at failure.
    /// Carries k_uo and εs_t — the two values Section 08 needs directly.
    /// </summary>
    ReinforcementStrainState MostTensileReinforcement,

    /// <summary>
    /// The reinforcement element reaching its individual strain limit first.
    /// Null when failure is governed by concrete crushing (balanced or compression control).
    /// </summary>
    ReinforcementStrainState? BarAtStrainLimit,

    /// <summary>
    /// Depth to the extreme tension reinforcement from the compression face (d).
    /// Section 08 cl 8.7.3 θ_e interpolation reads this directly.
    /// </summary>
    Length EffectiveDepthToExtremeTensionReinforcement,

    /// <summary>
    /// Which ControlPoint this EnvelopePoint was solved at.
    /// </summary>
    EnvelopeControlPoint ControlPoint

);
