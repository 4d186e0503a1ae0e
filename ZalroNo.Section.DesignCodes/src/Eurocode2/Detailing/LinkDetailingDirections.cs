using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>링크 방향 판정 — 하중이 어느 단면 축에 전단을 싣는지(배치 규칙).</summary>
public static class LinkDetailingDirections
{
    /// <summary>
    /// 링크가 막아야 하는 축 — 세그먼트를 이루는 case들의 `DesignActions` 중 전단을 실은 축(`Vy`, `Vx` 순)이고, 없으면 `Vy` 하나다.
    /// </summary>
    /// <remarks>판별식은 `DesignActions.CarriesShear`이며, 각 case의 힘은 `DesignActions.For`가 부재 종류에 맞춰 해석한다.</remarks>
    public static IReadOnlyList<ShearAxis> Of<TCase>(IEnumerable<TCase> cases, MemberType memberType) where TCase : IDesignCase
    {
        // Materialised once, because the query below scans these actions again for each axis.
        var actions = SectionResistanceCases.Of(cases).Select(lc => DesignActions.For(lc.Forces, memberType)).ToList();

        var Ws = (from Axis in new[] { ShearAxis.Vy, ShearAxis.Vx } where actions.Any(action => action.CarriesShear(Axis)) select Axis).ToArray();

        // With no shear-carrying case, or no cases at all, Vy alone is returned, so the result is
        // never empty.
        return Ws.Length != 0 ? Ws : [ShearAxis.Vy];
    }
}
