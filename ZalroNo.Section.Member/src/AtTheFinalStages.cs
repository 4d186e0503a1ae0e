/*
 * Immutable generic pair of two required values of the same type, FinalShort and FinalLong, each
 * set only at initialization.
 */
namespace ZalroNo.Section.Member;

public sealed record AtTheFinalStages<T>
{
    public required T FinalShort { get; init; }
    public required T FinalLong { get; init; }
}
