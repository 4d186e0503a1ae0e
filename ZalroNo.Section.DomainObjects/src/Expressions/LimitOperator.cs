namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// The comparison a <see cref="LimitCheck"/> makes between its subject and its limit.
/// </summary>
public enum LimitOperator
{
    GreaterThan,
    GreaterOrEqual,
    LessThan,
    LessOrEqual,
    Equal,
}
