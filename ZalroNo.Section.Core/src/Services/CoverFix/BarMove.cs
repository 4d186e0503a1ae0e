using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Фактическое перемещение элемента при исправлении защитного слоя: старая и
/// новая позиция ОСИ, диаметр и вид элемента.
/// </summary>
/// <param name="BarId">Идентификатор элемента (арматурного стержня или ОН).</param>
/// <param name="OldX">Прежняя координата TS X, мм.</param>
/// <param name="OldY">Прежняя координата TS Y, мм.</param>
/// <param name="NewX">Новая координата TS X, мм.</param>
/// <param name="NewY">Новая координата TS Y, мм.</param>
/// <param name="Diameter">Диаметр элемента, мм.</param>
/// <param name="Kind">Вид элемента — колонка для отбора по виду.</param>
public readonly record struct BarMove(
    Guid BarId,
    double OldX,
    double OldY,
    double NewX,
    double NewY,
    double Diameter,
    ElementKind Kind);
