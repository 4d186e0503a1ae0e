/*
 * A load row shows one external load's fixed details and the stage window it acts over, and it
 * lets the designer drag either end of that window. Drags only change the preview: Start, End, the
 * bar and the tooltip. A drop hands the new end, together with the stored other end, to the grid.
 * Cancelling redraws the stored window.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using Serilog;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One external load, held for its whole window: its own record in the make-up, and the bar of that
/// window above the row.
/// </summary>
public sealed partial class LoadRowViewModel : StageGridItemViewModel
{
    private readonly PrecastTransport _transport;
    [Reactive]
    private Stage _start;
    [Reactive]
    private Stage _end;
    /// <summary>
    /// Initial value only; the constructor's ShowWindow call replaces it with the load's own
    /// window.
    /// </summary>
    [Reactive]
    private StageBar _bar = StageBar.StartingIn(Stage.Transfer);
    [Reactive]
    private string _tooltip = "";

    internal LoadRowViewModel(PrecastLoad load, PrecastTransport transport, StageGridViewModel grid)
        : base(grid)
    {
        Load = load;
        _transport = transport;
        Name = load.Name;
        Category = LoadCopy.ShortName(load.Category);
        // Shows "n/a" when the category gives no ψ triple.
        Psi = LoadPsi.Of(load.Category) is (var psiZero, var psiOne, var psiTwo)
            ? LoadCopy.PsiColumns(psiZero, psiOne, psiTwo) : "n/a";
        Value = LoadCopy.ValueOf(load.Shape);
        Figure = LoadCopy.Figure(load.Shape);
        Unit = LoadCopy.Unit(load.Shape);
        EditName = LoadCopy.EditTheLoad(load.Name);
        StartName = LoadCopy.FirstStage(load.Name);
        EndName = LoadCopy.LastStage(load.Name);
        ShowWindow();
    }

    public PrecastLoad Load { get; }
    public string Name { get; }
    public string Category { get; }
    public string Psi { get; }
    public string Value { get; }
    public string Figure { get; }
    public string Unit { get; }
    public string EditName { get; }
    public string StartName { get; }
    public string EndName { get; }

    [ReactiveCommand]
    private void Edit() => Grid.OpenLoad(this);

    /// <summary>
    /// Where the window would move to if it were dropped on this column: shown above the row as the
    /// drag crosses it, committed only on <see cref="DropStartAt"/>.
    /// </summary>
    public void DragStartTo(int column)
    {
        // Clamps the start so it never passes the current End; dragging beyond End makes start and
        // end meet.
        var start = StageBar.StartIn(column);
        Preview(start > End ? End : start, End);
    }

    public void DragEndTo(int column)
    {
        var end = StageBar.EndIn(column);
        // The same clamp the other way: the end never goes before Start.
        Preview(Start, end < Start ? Start : end);
    }

    public void DropStartAt(int column) =>
        Grid.MoveLoadWindow(this, StageBar.StartIn(column), Load.Window.End);

    public void DropEndAt(int column) =>
        Grid.MoveLoadWindow(this, Load.Window.Start, StageBar.EndIn(column));

    public void CancelDrag() => ShowWindow();

    internal void ShowWindow() => Preview(Load.Window.Start, Load.Window.End);

    /// <summary>
    /// Sets Start, End, Bar and Tooltip together from one window, for both drag previews and the
    /// stored window.
    /// </summary>
    private void Preview(Stage start, Stage end)
    {
        Start = start;
        End = end;
        var window = new StageWindow(start, end);
        Bar = StageBar.Over(window, _transport);
        Tooltip = LoadCopy.Acts(window);
    }
}
