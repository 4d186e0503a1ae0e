using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// link의 설치 평면 — 전단 축(`Axis`)과 그 축에 대해 제공된 전단 철근 형상(`LegsParallelToTheShear`)으로 정해진다.
/// </summary>
public sealed record LinkPlane(
    ShearAxis Axis,
    ProvidedShearReinforcement LegsParallelToTheShear
);
