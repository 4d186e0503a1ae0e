/*
 * Holds the left and right bearing supports and core fills, with a shared default where neither
 * end states a support material or fill.
 */
namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// Sile leveklerinin nihai olarak tanýmlandýðý veri nesneleri.
/// </summary>
public sealed record FinalBearings(
    BearingSupport Left,
    BearingSupport Right,
    CoreFill LeftFill,
    CoreFill RightFill)
{
    /// <summary>
    /// A single instance is built once and returned on every access.
    /// </summary>
    public static FinalBearings NotStated { get; } = new(
        new BearingSupport.NotStated.NoSupportMaterial(),
        new BearingSupport.NotStated.NoSupportMaterial(),
        new CoreFill.None(),
        new CoreFill.None());
}
