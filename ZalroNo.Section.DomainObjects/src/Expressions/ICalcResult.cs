namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// A calculated or input value that shows as its symbol and its evaluated result.
/// </summary>
public interface ICalcResult
{
    /// <summary>Symbol string (e.g. "h").</summary>
    string Symbol { get; }

    /// <summary>Numeric + unit of the evaluated value.</summary>
    string Result { get; }
}
