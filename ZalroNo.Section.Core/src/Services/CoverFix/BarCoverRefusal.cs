using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Отказ защитного слоя на уровне ОТДЕЛЬНОГО элемента: для этого элемента не
/// нашлось допустимой позиции.
/// </summary>
/// <param name="PieceId">Идентификатор элемента, которому не хватило кандидата.</param>
/// <param name="Kind">Вид элемента — та же колонка, что и у <see cref="BarMove.Kind"/>.</param>
/// <param name="Reason">Причина отказа.</param>
public readonly record struct BarCoverRefusal(
    Guid PieceId,
    ElementKind Kind,
    CoverPlacement Reason);
