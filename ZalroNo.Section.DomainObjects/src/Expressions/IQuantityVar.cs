namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// A leaf bound to a quantity, whatever the quantity's type.
/// </summary>
public interface IQuantityVar
{
    SymbolDef Symbol { get; }
}
