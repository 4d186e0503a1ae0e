using ZalroNo.Section.DesignCodes.Fire;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// Annex G.2's bars for the EN 1168 fire reading: the levels of the ordinary reinforcement and its yield strength.
/// </summary>
/// <param name="Levels">The bars' levels, each with its <c>a_i</c> and the <b>total</b> area it carries.</param>
/// <param name="F_yk">The bars' characteristic yield strength.</param>
public sealed record HollowCoreFireBars(IReadOnlyList<FireSteelLevel> Levels, Pressure F_yk);
