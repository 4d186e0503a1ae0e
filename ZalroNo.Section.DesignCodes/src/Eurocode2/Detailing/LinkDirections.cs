using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>링크 방향의 검사 결과.</summary>
public abstract record LinkDirections
{
    /// <summary>
    /// The private constructor leaves the nested records as the only variants, so a switch over
    /// this type can cover every case.
    /// </summary>
    private LinkDirections() { }

    /// <summary>
    /// 수직 전단만 검사하는 경우.
    /// </summary>
    public sealed record VerticalShearOnly : LinkDirections;

    public sealed record ByDirection(
        // 검사하는 축: 세그먼트를 이루는 case들의 `DesignActions.CarriesShear` 합집합(`LinkDetailingDirections.Of`).
        IReadOnlyList<ShearAxis> Checked,
        ShearAxis Governing,
        string GoverningShearLatex                   // 지배 편의 전단기호명
    ) : LinkDirections;
}
