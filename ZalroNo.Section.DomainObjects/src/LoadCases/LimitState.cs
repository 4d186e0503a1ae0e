namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The limit-state families for which a load combination matrix or a checking result is defined. Together with an
/// <see cref="LoadType"/> this drives which characteristic value and which partial coefficient the clause tables of a
/// design code pick (EN 1990 §6.4).
/// </summary>
public enum LimitState
{
    /// <summary>The ultimate limit state verification rule.</summary>
    ULS = 0,

    /// <summary>
    /// The ultimate limit state where the verification concerns the static equilibrium of a structure or part of it,
    /// treated as a rigid body (EQU).
    /// </summary>
    EQU = 1,

    /// <summary>The characteristic (rare) serviceability limit state, used for irreversible limit-state criteria.</summary>
    SLS_Characteristic = 2,

    /// <summary>The frequent serviceability limit state, used for reversible limit-state criteria.</summary>
    SLS_Frequent = 3,

    /// <summary>The quasi-permanent serviceability limit state, used for time-dependent criteria.</summary>
    SLS_QuasiPermanent = 4,

    /// <summary>The accidental-action verification situation.</summary>
    ACC = 5
}
