/*
 * Closed choice of Fixed or Free; the private constructor stops any other type from deriving.
 */
namespace ZalroNo.Section.Core.Models.Design;

public abstract record AxisRestriction
{
    private AxisRestriction() { }

    public sealed record Fixed : AxisRestriction;

    public sealed record Free : AxisRestriction;
}
