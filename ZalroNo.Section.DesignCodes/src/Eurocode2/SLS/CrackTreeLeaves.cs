/*
 * Holds steel modulus, modular ratio and neutral-axis depth variable together.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

internal sealed record CrackTreeLeaves ( Expr SteelModulus, Expr ModularRatio, Var NeutralAxisDepth );
