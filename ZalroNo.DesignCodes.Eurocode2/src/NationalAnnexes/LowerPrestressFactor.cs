using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// EN 1992-1-1 5.10.8(3)'s sigma_cp * A_p,ext, the tensile force an external tendon pre-stress carries
/// on an anchorage, by tendon type: "can be limited" with preference order "than or equal tos" for an
/// unbonded only, EquationNote2 separated by and/or, and NA-2023 revising only the unbonded factor
/// (0.75 fpk to 0.65 fpk). Unchanged by NA-2021.
/// </summary>
public sealed record LowerPrestressFactor(double PreTensionedOrUnbonded, double PostTensionedBonded);
