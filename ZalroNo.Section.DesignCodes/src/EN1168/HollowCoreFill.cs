/*
 * Immutable positional record grouping core count, core width, effective depth and concrete grade.
 */
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record HollowCoreFill(int Cores, Length CoreWidth, Length EffectiveDepth, ConcreteGrade Grade);
