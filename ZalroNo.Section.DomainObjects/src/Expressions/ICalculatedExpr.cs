namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// An expression whose value is calculated from an inner expression rather than given.
/// </summary>
public interface ICalculatedExpr
{
}
