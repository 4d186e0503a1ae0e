using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>What was accumulated up to the checked age — the sudden plain's only band, the creep and
/// shrinkage plains' one banding each — the wrapped stress and its folded-E totals are made up exactly
/// thus. Null where nothing of that kind is acted; <c>Sudden</c> is null for a
/// quasi-permanent. The totals persist past the opening too.</summary>
internal sealed record DifferentialCurvatures(
    CalcValue<UnitsNet.ReciprocalLength>? Sudden,
    CalcValue<UnitsNet.ReciprocalLength>? Creep,
    CalcValue<UnitsNet.ReciprocalLength>? Shrinkage);
