/*
 * Record pairing torque T_Ed with the outermost web's length, its name and a torsion width.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record HollowCoreTorsion(Torque T_Ed, Length OutermostWeb, string OutermostWebName, TorsionWidth b);
