/*
 * Ties an expression to its symbol and display text.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

public sealed record ComparedQuantity(Expr Expr, String Symbol, String Display);
