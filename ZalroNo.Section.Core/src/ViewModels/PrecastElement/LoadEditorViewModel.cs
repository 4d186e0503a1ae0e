namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;
using ReactiveUI;

/// <summary>
/// The load editor: pick what kind of load it is, give it a force, and say where it acts. Every control
/// offers only what applies to the kind picked and the member at hand — a ledge reaction only where the
/// section has a ledge.
/// </summary>
/// <remarks>
/// <para>
/// Opening it builds a draft; nothing reaches the grid until <b>Add</b> or <b>Apply</b> checks it in
/// <see cref="Built"/>, and the grid may still refuse it, its words then shown on the page.
/// </para>
/// </remarks>
public sealed partial class LoadEditorViewModel : ReactiveObject
{
    private readonly StageGridViewModel _grid;
    private readonly PrecastLoad? _editing;
    private readonly IReadOnlyList<PrecastLoad> _loads;
    /// <summary>
    /// True only while Refresh runs. Property changes raised from inside Refresh are then ignored
    /// by the Changed handler, so a refresh never drops refusals or starts another refresh.
    /// </summary>
    private bool _refreshing;

    /// <summary>The kinds this member can take, in the order the drop-down lists them.</summary>
    private readonly ImmutableArray<LoadKind> _offeredKinds;
    /// <summary>
    /// Fixed at construction. Only an InvertedTGeometryState with a ledge wider than zero sets
    /// either flag, so a later change to the section does not reach an open editor.
    /// </summary>
    private readonly bool _hasLeftLedge, _hasRightLedge;

    internal LoadEditorViewModel(StageGridViewModel grid, PrecastMember member,
        PrecastLoad? editing, LoadField opensOn = LoadField.Name)
    {
        _grid = grid;
        _editing = editing;
        OpensOn = opensOn;
        Title = editing is null ? "New load" : "Edit load";
        SaveLabel = editing is null ? "Add" : "Apply";
        CanDelete = editing is not null;
        // A new load is named from the count of loads the member already has.
        _name = editing?.Name ?? LoadCopy.NextName(member.Loads.Count);

        // The member's own load list, so the draft knows whose it is.
        _loads = member.Loads;

        // A member's own cross-section decides the ledges its load can put a reaction on; any other
        // geometry has none.
        var geometry = member.Section.Geometry as InvertedTGeometryState;
        // Both flags are false when the geometry is not an InvertedTGeometryState, because the
        // pattern fails on null.
        _hasLeftLedge = geometry is { LeftLedge: > 0 };
        _hasRightLedge = geometry is { RightLedge: > 0 };

        // A ledge reaction is offered where the section has a ledge, or where the load being edited
        // already is one, so opening it again still shows its kind. Otherwise a parametric beam offers
        // the kinds along a beam, and any other section all of them.
        bool picked = editing?.Shape is PrecastLoadShape.LedgeLine;
        // Keeping a ledge line's own kind on offer means Fill can set LedgeReaction even on a
        // section that no longer has a ledge.
        _offeredKinds = _hasLeftLedge || _hasRightLedge || picked
            ? LoadKind.AlongABeam.Append(new LoadKind.LedgeReaction()).ToImmutableArray()
            : member.Section.IsParametricBeam ? LoadKind.AlongABeam
            : LoadKind.All;

        // The first offered kind is only the starting value for a new load. For an edit, Fill
        // replaces it.
        _kind = _offeredKinds[0];
        // The extent starts as the whole member, so switching to "Start to end" begins at 0 and
        // the member length.
        _start_m = 0;
        _end_m = member.Length_m;
        if (editing is null)
        {
            // A new load is the everyday one — of imposed use — along the whole length and across the
            // whole width.
            _category = LoadCategoryChoice.Of(new PrecastLoadCategory.Imposed(ImposedCategory.CategoryA));
            _family = _category.Family;
            _value = 2.5;
        }
        else Fill(editing);

        // Fill and the defaults above run before the subscription below exists. Their property
        // sets therefore trigger no per-field refresh, and this single call builds every list.
        Refresh();

        // Anything but one of the refusals below changes what the page must offer — and removes any old
        // refusal, so nothing goes on shouting about a line already corrected.
        Changed.Where(c => !_refreshing && c.PropertyName?.EndsWith("Refusal", StringComparison.Ordinal) != true)
               .Subscribe(c =>
               {
                   // The refusal properties end in "Refusal", so the filter stops clearing them
                   // from re-entering this handler.
                   DropRefusals();
                   // Clamping sets the value again, which re-enters this handler once. That second
                   // pass finds the value at 0 and changes nothing.
                   RaiseToZero(c.PropertyName);
                   Refresh();
               });
    }

    /// <summary>The title bar's name — "New load" or "Edit load".</summary>
    public string Title { get; }

    /// <summary>The button that saves this page — "Add" or "Apply".</summary>
    public string SaveLabel { get; }

    /// <summary>True only over an edit — a new load has nothing to remove.</summary>
    public bool CanDelete { get; }

    /// <summary>Where the caret is put when the page opens.</summary>
    public LoadField OpensOn { get; }

    // ---- the ledge slab span, where a reaction lands first -------------------------

    /// <summary>
    /// The slab span field <paramref name="load"/> still lacks, if it is a ledge line with a downward
    /// reaction on a ledge and no slab span for it — left before right.
    /// </summary>
    internal static LoadField? SlabSpanAwaitedBy(PrecastLoad load)
    {
        // The left ledge is asked first, and the right only where the left lacks nothing.
        if (load.Shape is PrecastLoadShape.LedgeLine { LeftDownward_kNPerM: > 0, LeftSlabSpan_m: null })
            return LoadField.LeftSlabSpan;

        // The right ledge is reached only when the left ledge lacks no span. A line missing both
        // spans therefore reports LeftSlabSpan first.
        return load.Shape is PrecastLoadShape.LedgeLine { RightDownward_kNPerM: > 0, RightSlabSpan_m: null }
            ? LoadField.RightSlabSpan
            : null;
    }
}
