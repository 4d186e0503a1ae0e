using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Core.State;
namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Reinforcement behaviour used by the bending analysis, derived once from the
/// user's hardening flag and the compressive strength of the steel.
/// </summary>
public abstract record BendingLessonSteel
{
    /// <summary>
    /// Elastic–plastic steel yielding at <c>f_yd</c> in both tension and compression.
    /// </summary>
    public sealed record ElasticPlasticYieldingAtFydBothWays(double F_yd_MPa, double Es_MPa)
        : BendingLessonSteel;

    /// <summary>
    /// Steel whose compressive strength <c>f_sck</c> differs from <c>f_yk</c>.
    /// </summary>
    public sealed record YieldsInCompressionAtFsck(double F_sck_MPa, double F_yk_MPa)
        : BendingLessonSteel;

    /// <summary>Hardening included — no payload.</summary>
    public sealed record HardensPastYield : BendingLessonSteel;

    private BendingLessonSteel()
    {
    }

    /// <summary>
    /// f_yd_MPa is used only when the result is the elastic–plastic variant.
    /// </summary>
    public static BendingLessonSteel Of(SteelState steel, ColdWorkedCompressionSource source, double f_yd_MPa)
    {
        // Hardening takes precedence, so f_sck is not looked up at all.
        if (steel.IncludeHardening)
        {
            return new HardensPastYield();
        }

        var fsck = ReinforcementCompressiveStrength.For(steel.Grade, source).Fsck_MPa;
        // Relative tolerance: with f_yk 500 MPa, f_sck within 5e-7 MPa counts as equal and gives
        // the elastic–plastic variant.
        var cappedPastSeal = !(Math.Abs(fsck - steel.Grade.Fyk_MPa) <= 1e-9 * steel.Grade.Fyk_MPa);
        // Es_GPa must be set on the elastic–plastic branch; 200 GPa becomes 200000 MPa.
        return cappedPastSeal
            ? new YieldsInCompressionAtFsck(fsck, steel.Grade.Fyk_MPa)
            : new ElasticPlasticYieldingAtFydBothWays(f_yd_MPa, steel.Grade.Es_GPa!.Value * 1000);
    }
}
