using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Extreme values of a CheckCharacteristic within its domain.
///
/// RSup: max value and the input that gives it.
/// RInf: min value and the input that gives it.
/// </summary>
public sealed record CharacteristicBounds(
    double RSup,
    StepExpr Upper,
    SectionCheckInput AtUpper,
    double RInf,
    StepExpr Lower,
    SectionCheckInput AtLower);
