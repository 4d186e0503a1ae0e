/*
 * Pairs an Expr value with a description and optional annotation.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

public sealed record CarriedValue(
    Expr Value,
    string Description,
    string? Annotation = null);
