using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Projections;

public sealed record SteelCompressiveStrength(double Fscd_MPa, PopupContent Popup)
{
    // Sole owner of composing the reinforcement compressive strength with its carrier's partial factor.
    // Null when nothing halves the compressive strength.
    public static SteelCompressiveStrength? For(
        ReinforcementGrade grade, double gamma_s, ColdWorkedCompressionSource source)
    {
        ReinforcementCompressiveStrength strength = ReinforcementCompressiveStrength.For(grade, source);
        string? halvedBy = strength.HalvedBy;
        // Without a halving source there is no design value and no popup.
        if (halvedBy is null)
            return null;

        // The design strength comes from the characteristic Fsck divided through gamma_s, and the
        // popup shows this same value.
        CalcValue<Pressure> Fscd = MaterialExprs.Fscd(strength.Fsck, gamma_s);
        return new SteelCompressiveStrength(
            Fscd.Value.Megapascals, SteelPopupBuilder.BuildFscd(grade, strength, Fscd, halvedBy));
    }
}
