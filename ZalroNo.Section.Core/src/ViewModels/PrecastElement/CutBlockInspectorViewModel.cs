using System;
using System.Collections.Immutable;
using ZalroNo.Section.Core.PrecastElement;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One cut block's own numbers: where it starts and ends along the member and how wide it
/// is at each end.
///
/// What belongs here is what the sketch shows. The steel that stood in the block — which
/// tendons, how many bars — is what <see cref="PlanCopy.Note"/> says, and it is a statement
/// about the finished member, which is the one thing this surface does not let you change.
/// </summary>
/// <remarks>
/// Every change arrives as the whole block. A edge that crosses the other — the end before
/// the start, the right edge behind the left — or a step outside the slab is not a clamped
/// value; it is a move the drawing refuses, so the field snaps back and says why. A value
/// that cannot be read as a number does the same.
/// </remarks>
public sealed partial class CutBlockInspectorViewModel : ReactiveObject
{
    private readonly Action<int, PrecastCutBlock> _edit;
    private readonly Action<int> _remove;
    private readonly Action _close;
    private PrecastCutBlock? _block;
    private int _index;

    internal CutBlockInspectorViewModel(
        Action<int, PrecastCutBlock> edit,
        Action<int> remove,
        Action close)
    {
        _edit = edit;
        _remove = remove;
        _close = close;
    }

    [Reactive] private bool _isOpen;
    [Reactive] private string _title = "";
    [Reactive] private string _note = "";
    [Reactive] private string? _refusal;
    [Reactive] private string? _rejected;

    /// <summary>The slab's length.</summary>
    [Reactive] private double _length_m;

    /// <summary>The width <see cref="ToY"/> is measured within.</summary>
    [Reactive] private double _width_mm;

    private double? _fromX;

    /// <summary>Where the block begins, measured along the member.</summary>
    public double? FromX
    {
        get => _fromX;
        set => Set(ref _fromX, value, nameof(FromX),
            block => block.FromX_m,
            (block, typed) => typed < block.ToX_m
                ? new PrecastCutBlock(typed, block.ToX_m, block.FromLeftEdge_mm, block.ToLeftEdge_mm)
                : null);
    }

    private double? _toX;
    public double? ToX
    {
        get => _toX;
        set => Set(ref _toX, value, nameof(ToX),
            block => block.ToX_m,
            (block, typed) => typed > block.FromX_m
                ? new PrecastCutBlock(block.FromX_m, typed, block.FromLeftEdge_mm, block.ToLeftEdge_mm)
                : null,
            block => PlanCopy.EndsBeforeItStarts(block.FromX_m));
    }

    private double? _fromY;
    public double? FromY
    {
        get => _fromY;
        set => Set(ref _fromY, value, nameof(FromY),
            block => block.FromLeftEdge_mm,
            (block, typed) => typed < block.ToLeftEdge_mm
                ? new PrecastCutBlock(block.FromX_m, block.ToX_m, typed, block.ToLeftEdge_mm)
                : null);
    }

    private double? _toY;
    public double? ToY
    {
        get => _toY;
        // ToY is the only coordinate held inside the slab's width. With a width of 1200 and FromY
        // at 100, typing 1250 snaps back and typing 1200 is accepted.
        set => Set(ref _toY, value, nameof(ToY),
            block => block.ToLeftEdge_mm,
            (block, typed) => typed > block.FromLeftEdge_mm && typed <= _width_mm
                ? new PrecastCutBlock(block.FromX_m, block.ToX_m, block.FromLeftEdge_mm, typed)
                : null);
    }

    [ReactiveCommand]
    // A block that has been closed away has nothing left to remove.
    private void Remove()
    {
        if (_block is null)
        {
            return;
        }

        _remove(_index);
    }

    [ReactiveCommand]
    private void Close() => _close();

    internal void Show(
        int index,
        PrecastCutBlock block,
        SlabAcross across,
        double length_m,
        ImmutableArray<string> refusals)
    {
        _index = index;
        _block = block;
        Length_m = length_m;
        Width_mm = across.Width_mm;
        Title = PlanCopy.Name(index);
        Note = PlanCopy.Note(across.StrandsCutBy(block), across.BarsCutBy(block), block.ReachesAnEdgeOf(across.Width_mm), block.RunsTheLengthOf(length_m));
        // Each refusal goes on its own line, and no refusals shows nothing.
        Refusal = refusals.IsEmpty ? null : string.Join(Environment.NewLine, refusals);
        Rejected = null;

        // The backing fields are written directly rather than through the setters, so loading a
        // block never passes through Set and never sends an edit.
        this.RaiseAndSetIfChanged(ref _fromX, block.FromX_m, nameof(FromX));
        this.RaiseAndSetIfChanged(ref _toX, block.ToX_m, nameof(ToX));
        this.RaiseAndSetIfChanged(ref _fromY, block.FromLeftEdge_mm, nameof(FromY));
        this.RaiseAndSetIfChanged(ref _toY, block.ToLeftEdge_mm, nameof(ToY));

        IsOpen = true;
    }

    internal void Hide()
    {
        // Clearing the block is what makes later field changes and Remove do nothing.
        _block = null;
        IsOpen = false;
    }

    /// <summary>
    /// Moves one coordinate, or puts its field back where it was.
    ///
    /// An empty field is just put back: there is no block to have moved it to, and a field
    /// left empty is what the next selection starts from anyway. A move the drawing will not
    /// make is put back the same way, with what refused it.
    /// </summary>
    private void Set(
        ref double? field,
        double? value,
        string name,
        Func<PrecastCutBlock, double> current,
        Func<PrecastCutBlock, double, PrecastCutBlock?> moved,
        Func<PrecastCutBlock, string?>? rejectedBecause = null)
    {
        // A typed value equal to the field is no move. A closed inspector has no block, so its
        // fields accept nothing.
        if (value == field || _block is not { } existing)
        {
            return;
        }

        // Raising the typed value first means that putting the field back below is a real change,
        // so the view is told and drops the typed text. If the field still held the old value,
        // putting that value back would raise nothing.
        this.RaiseAndSetIfChanged(ref field, value, name);

        // NaN, infinities and negative values are not numbers the drawing can be asked
        // about; a null comes from a field the user emptied out. Either way there is
        // nothing to have moved the block to.
        var block = value is { } number && double.IsFinite(number) && number >= 0
            ? moved(existing, number)
            : null;

        // A move that gives back the same block is put back with no reason shown, and no edit is
        // sent.
        if (block is null || block == existing)
        {
            this.RaiseAndSetIfChanged(ref field, current(existing), name);
            // Both an unreadable entry and a refused move land here. Only ToX supplies a reason,
            // so the other fields snap back silently.
            Rejected = block is null ? rejectedBecause?.Invoke(existing) : null;
            return;
        }

        Rejected = null;
        _edit(_index, block);
    }
}
