/*
 * Pairs a fire function with a fire duration as a record with value equality, and lists every such
 * pair once.
 */
namespace ZalroNo.Section.DesignCodes.Fire;

using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using ZalroNo.Section.DomainObjects.Expressions;

public sealed record FireClass(FireFunction Function, FireDuration Duration)
{
    /// <summary>
    /// Every function combined with every duration, built once: functions in the outer loop,
    /// durations in the inner, both in Enum.GetValues order.
    /// </summary>
    public static IReadOnlyList<FireClass> All { get; } = [..Enum.GetValues<FireFunction>().SelectMany(function => Enum.GetValues<FireDuration>(), (function, duration) => new FireClass(function, duration))];

    /// <inheritdoc cref="object.ToString"/>
    public override string ToString() => $"{Function} {(int)Duration}";
}
