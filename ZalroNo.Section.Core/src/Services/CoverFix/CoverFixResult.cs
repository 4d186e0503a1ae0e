using System.Collections.Immutable;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Полный результат обработки одного устаревшего снимка.
/// </summary>
/// <param name="NewReinforcement">Новое состояние арматуры; при отказе равно
/// <see cref="CoverFixPieces.Reinforcement"/> из summary (без мутации).</param>
/// <param name="NewPrestressing">Новое состояние ОН; при отказе равно
/// <see cref="CoverFixPieces.Prestressing"/> из summary (без мутации).</param>
/// <param name="Moves">Фактически перемещенные элементы с колонкой
/// <see cref="ElementKind"/> и старой/новой позицией.</param>
/// <param name="Refusals">Отказы на уровне ОТДЕЛЬНОГО элемента (не пары) с той же
/// колонкой вида элемента и причиной — <see cref="CoverPlacement"/>.</param>
/// <param name="AnyChanges">True, если есть хотя бы одно перемещение.</param>
public sealed record CoverFixResult(
    ReinforcementState NewReinforcement,
    PrestressingState NewPrestressing,
    ImmutableArray<BarMove> Moves,
    ImmutableArray<BarCoverRefusal> Refusals,
    bool AnyChanges)
{
    /// <summary>
    /// Результат без изменений: состояние остается ровно таким, каким прочитано в
    /// summary (без мутации).
    /// </summary>
    public static CoverFixResult NoChange(CoverFixPieces pieces)
        => new(
            pieces.Reinforcement,
            pieces.Prestressing,
            ImmutableArray<BarMove>.Empty,
            ImmutableArray<BarCoverRefusal>.Empty,
            AnyChanges: false);

    /// <summary>
    /// Виды перемещенных и отказавших элементов — по одному на каждое перемещение,
    /// затем на каждый отказ.
    /// </summary>
    public IReadOnlyCollection<ElementKind> Kinds
    {
        // Each read builds a new list and passes over both arrays, so callers never share one list
        // and each read costs the same work again.
        get
        {
            List<ElementKind> kinds = [];
            // Moves come first, so an index below Moves.Length maps to Moves at that index. For
            // example, 2 moves and 1 refusal give kinds [move0, move1, refusal0].
            kinds.AddRange(Moves.Select(m => m.Kind));
            // For a NoChange result both arrays are empty, so Kinds is empty.
            kinds.AddRange(Refusals.Select(r => r.Kind));
            // The count always equals Moves.Length plus Refusals.Length.
            return kinds.AsReadOnly();
        }
    }
}
