namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// An expression that stands under a symbol of its own.
/// </summary>
public interface ISymbolicExpr
{
    string ToSymbol();
}
