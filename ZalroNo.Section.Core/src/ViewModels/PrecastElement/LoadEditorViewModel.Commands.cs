namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using System;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;
using ReactiveUI.SourceGenerators;

/// <summary>
/// The page's buttons and drop-downs. Each command sets the draft, and the whole page — every other
/// drop-down, the fields worth filling — follows it.
/// </summary>
public sealed partial class LoadEditorViewModel
{
    /// <summary>The load's kind — everything below offers only what <paramref name="option"/> applies.</summary>
    [ReactiveCommand]
    private void PickKind(LoadKindOption option) => Kind = option.Kind;

    /// <summary>The family <paramref name="option"/> names — of a single family, the one category it has.</summary>
    [ReactiveCommand]
    private void PickFamily(LoadFamilyOption option)
    {
        var only = option.Family.Members;
        // A single-category family takes that category. A category already in the chosen family is
        // kept. Otherwise the category is cleared, and Built refuses with "Pick a category" until
        // a subcategory is picked.
        Category = only.Length == 1 ? only[0] : Category?.Family == option.Family ? Category : null;
        // Each set here triggers its own refresh, and the last one sees both the new family and
        // the new category.
        Family = option.Family;
    }

    /// <summary>The exact category <paramref name="option"/> names, within its family.</summary>
    [ReactiveCommand]
    private void PickSubcategory(LoadSubcategoryOption option) => Category = option.Choice;

    /// <summary>Whether <paramref name="option"/> covers the whole length.</summary>
    [ReactiveCommand]
    private void PickExtent(LoadExtentOption option) => IsFullLength = option.IsFullLength;

    /// <summary>Whether <paramref name="option"/> covers the whole width.</summary>
    [ReactiveCommand]
    private void PickPlacement(LoadPlacementOption option) => IsFullWidth = option.IsFullWidth;

    /// <summary>Moves the window's start onto <paramref name="option"/>, leaving its end where it is.</summary>
    [ReactiveCommand]
    private void PickFrom(LoadStageOption option)
    {
        // Moving the start past the current end drags the end along, so the window never ends
        // before it starts.
        var window = ActingWindow();
        if (window is not null)
            ChosenWindow = new StageWindow(option.Stage, window.End < option.Stage ? option.Stage : window.End);
    }

    /// <summary>Moves the window's end onto <paramref name="option"/>, leaving its start where it is.</summary>
    [ReactiveCommand]
    private void PickTo(LoadStageOption option)
    {
        // Moving the end before the current start drags the start back to it, mirroring PickFrom.
        var window = ActingWindow();
        if (window is not null)
            ChosenWindow = new StageWindow(window.Start > option.Stage ? option.Stage : window.Start, option.Stage);
    }

    /// <summary>The window the page is currently drawn over, if any.</summary>
    private StageWindow? ActingWindow() => ChosenWindow ?? _editing?.Window ?? Category?.NewWindow;

    /// <summary>
    /// Old refusals are cleared first, so only the outcome of this attempt shows. The grid's answer
    /// is what goes into Refusal, and the second argument tells it whether the load is new.
    /// </summary>
    [ReactiveCommand]
    private void Save()
    {
        DropRefusals();
        var load = Built();
        if (load is not null)
            Refusal = _grid.SaveLoad(load, _editing is null);
    }

    [ReactiveCommand] private void Cancel() => _grid.DiscardLoadEditor();

    [ReactiveCommand]
    private void Delete()
    {
        // A new draft has no load in the grid, so Delete does nothing there.
        if (_editing is { } load)
            _grid.DeleteLoad(load);
    }

    /// <summary>True while this draft still belongs to <paramref name="member"/>'s own load list.</summary>
    internal bool IsDraftFor(PrecastMember member) => _editing is null && ReferenceEquals(_loads, member.Loads);

    // ---- refusals --------------------------------------------------------------

    private void DropRefusals()
    {
        Refusal = null;
        NameRefusal = null;
        CategoryRefusal = null;
        ValueRefusal = null;
        AlongRefusal = null;
        AcrossRefusal = null;
    }

    /// <summary>
    /// Only the field just edited is clamped, so a negative value typed into a hidden field is left
    /// alone until that field is edited.
    /// </summary>
    private void RaiseToZero(string? property)
    {
        if (property == nameof(Value) && Value < 0) Value = 0;
        if (property == nameof(EndValue) && EndValue < 0) EndValue = 0;
        if (property == nameof(LeftLedgeValue) && LeftLedgeValue < 0) LeftLedgeValue = 0;
        if (property == nameof(RightLedgeValue) && RightLedgeValue < 0) RightLedgeValue = 0;
    }

    // ---- building and checking --------------------------------------------------

    /// <summary>The load the page now asks for, or <c>null</c> with a refusal set why not.</summary>
    private PrecastLoad? Built()
    {
        string why;

        // The checks run in page order and stop at the first failure, so exactly one refusal shows
        // at a time.
        if (string.IsNullOrWhiteSpace(Name)) { NameRefusal = why = "Enter a name for the load."; return Refused(why); }

        if (Category is not { } kind) { CategoryRefusal = why = "Pick a category for the load."; return Refused(why); }

        // The category is the one judge of a ψ factor, so this shows its own words.
        PrecastLoadCategory? category;
        // A category that rejects its ψ factors throws ArgumentException. The exception's message,
        // without the parameter name, becomes the refusal.
        try { category = kind.Category(Psi0, Psi1, Psi2); }
        catch (ArgumentException exception) { CategoryRefusal = why = SectionPrecastMemberRunner.WithoutParameterName(exception); return Refused(why); }
        // A null category here means a typed category still lacks one of its ψ factors.
        if (category is null) { CategoryRefusal = why = "Enter ψ₀, ψ₁ and ψ₂ for the typed category."; return Refused(why); }

        // A ledge reaction reads no size; its reactions are checked below.
        if (Kind is not LoadKind.LedgeReaction && (Value is null || Kind is LoadKind.Trapezoid && EndValue is null))
        { ValueRefusal = why = LoadCopy.NeedsAValue(Kind); return Refused(why); }

        switch (Kind)
        {
            // A point needs only its position, X_m.
            case LoadKind.Point when X_m is null:
                AlongRefusal = why = LoadCopy.NeedsAnExtent(Kind); return Refused(why);
            // Any other kind needs both ends unless it covers the full length.
            case not LoadKind.Point when !IsFullLength && (Start_m is null || End_m is null):
                AlongRefusal = why = LoadCopy.NeedsAnExtent(Kind); return Refused(why);
        }

        // The strip fields appear only when ShowsStrip is set, and both must be filled.
        if (ShowsStrip && (Offset_m is null || Width_m is null))
        { AcrossRefusal = why = LoadCopy.NeedsAPlacement(Kind, Offset_m is null, Width_m is null); return Refused(why); }

        PrecastExtent along;
        // The checks above guarantee that the null-forgiving reads here have values.
        try { along = IsFullLength ? new PrecastExtent.FullLength() : new PrecastExtent.Between(Start_m!.Value, End_m!.Value); }
        catch (ArgumentException exception) { AlongRefusal = why = SectionPrecastMemberRunner.WithoutParameterName(exception); return Refused(why); }

        PrecastPlacement? across;
        try { across = ShowsStrip ? new PrecastPlacement.Strip(Offset_m!.Value, Width_m!.Value) : null; }
        catch (ArgumentException exception) { AcrossRefusal = why = SectionPrecastMemberRunner.WithoutParameterName(exception); return Refused(why); }

        PrecastLoadShape? shape;
        try
        {
            // Uniform and trapezoid loads fall back to FullWidth when no strip is given. Line and
            // point loads pass null instead. A kind not listed here throws
            // SwitchExpressionException, which the catch below does not take.
            shape = Kind switch
            {
                LoadKind.Uniform => new PrecastLoadShape.Uniform(along, across ?? new PrecastPlacement.FullWidth(), Value!.Value),
                LoadKind.Trapezoid => new PrecastLoadShape.Trapezoid(along, across ?? new PrecastPlacement.FullWidth(), Value!.Value, EndValue!.Value),
                LoadKind.Line => new PrecastLoadShape.Line(along, (PrecastPlacement.Strip?)across, Value!.Value),
                LoadKind.LedgeReaction => LedgeShape(along),
                LoadKind.Point => new PrecastLoadShape.Point(X_m!.Value, (PrecastPlacement.Strip?)across, Value!.Value, ActsOnTheTopFace),
            };
        }
        catch (ArgumentException exception) { Refusal = why = SectionPrecastMemberRunner.WithoutParameterName(exception); return Refused(why); }
        // Only LedgeShape returns null here.
        if (shape is null) { Refusal = why = "Enter a reaction on at least one ledge."; return Refused(why); }

        // An edit keeps its Id, which is what the grid can match the load on. The window follows
        // the same order as ActingWindow.
        return new PrecastLoad
        {
            Id = _editing?.Id ?? Guid.NewGuid(),
            Name = Name.Trim(),
            Category = category,
            Shape = shape,

            // The window the stage fields show right now.
            Window = ChosenWindow ?? _editing?.Window ?? category.NewWindow,
        };
    }

    /// <summary>
    /// The message is already stored on a refusal property. This helper just lets each check set
    /// the refusal and return null in one statement.
    /// </summary>
    private static PrecastLoad? Refused(string _) => null;

    /// <summary>The ledge line across <paramref name="along"/> — the reactions that are on, and the slab
    /// span against each of them; <c>null</c> where neither ledge carries a reaction.</summary>
    private PrecastLoadShape.LedgeLine? LedgeShape(PrecastExtent along)
    {
        // A ledge whose field is hidden counts as zero. For example, a left value of 5 with no
        // left ledge contributes nothing.
        var left = ShowsLeftLedge ? LeftLedgeValue : 0;
        var right = ShowsRightLedge ? RightLedgeValue : 0;
        // An emptied field is null and refuses the shape. Negatives are clamped earlier, so a sum
        // of 0 or less means both reactions are zero.
        if (left is null || right is null || left + right <= 0) return null;
        return new PrecastLoadShape.LedgeLine(along, left.Value, right.Value,
            SpanOf(left.Value, LeftSlabSpan), SpanOf(right.Value, RightSlabSpan));
    }

    /// <summary>The span against <paramref name="reaction_kNPerM"/>, or <c>null</c> where there is none.</summary>
    /// <remarks>
    /// Only where a reaction asks one: a span typed over an empty reaction is stale, so it is left empty
    /// rather than handed on.
    /// </remarks>
    private static double? SpanOf(double reaction_kNPerM, double? span_m)
        => reaction_kNPerM > 0 && span_m is > 0 ? span_m : null;

    // ---- filling the page from a load --------------------------------------------

    /// <summary>Puts <paramref name="load"/>'s category, kind and shape into the page.</summary>
    private void Fill(PrecastLoad load)
    {
        _category = LoadCategoryChoice.Of(load.Category);
        _family = _category.Family;

        // A construction or custom category's three ψ factors, read back so opening a load shows the
        // same numbers it went in with; the other categories carry none.
        (_psi0, _psi1, _psi2) = load.Category switch
        {
            PrecastLoadCategory.Construction c => ((double?)c.Psi0, (double?)c.Psi1, (double?)c.Psi2),
            PrecastLoadCategory.Custom k => (k.Psi0, k.Psi1, k.Psi2),
            PrecastLoadCategory.Permanent or PrecastLoadCategory.Imposed
                or PrecastLoadCategory.Snow or PrecastLoadCategory.Wind => (default(double?), null, null),
        };

        // A shape not listed leaves the kind at the first offered one.
        switch (load.Shape)
        {
            case PrecastLoadShape.Uniform shape:
                Kind = new LoadKind.Uniform();
                FillAlong(shape.Along);
                FillAcross(shape.Across);
                Value = shape.Downward_kNPerM2;
                break;
            case PrecastLoadShape.Trapezoid shape:
                Kind = new LoadKind.Trapezoid();
                FillAlong(shape.Along);
                FillAcross(shape.Across);
                Value = shape.StartDownward_kNPerM2;
                EndValue = shape.EndDownward_kNPerM2;
                break;
            case PrecastLoadShape.Line shape:
                Kind = new LoadKind.Line();
                FillAlong(shape.Along);
                FillAcross(shape.Across);
                Value = shape.Downward_kNPerM;
                break;
            case PrecastLoadShape.LedgeLine shape:
                Kind = new LoadKind.LedgeReaction();
                FillAlong(shape.Along);
                LeftLedgeValue = shape.LeftDownward_kNPerM;
                RightLedgeValue = shape.RightDownward_kNPerM;
                LeftSlabSpan = shape.LeftSlabSpan_m;
                RightSlabSpan = shape.RightSlabSpan_m;
                break;
            case PrecastLoadShape.Point shape:
                // A point has no extent along the member, only a place on it.
                Kind = new LoadKind.Point();
                // A point leaves Start_m and End_m at their defaults, 0 and the member length.
                X_m = shape.X_m;
                ActsOnTheTopFace = shape.OnTheTopFace;
                FillAcross(shape.Across);
                Value = shape.Downward_kN;
                break;
        }
    }

    private void FillAlong(PrecastExtent along)
    {
        switch (along)
        {
            // A full-length load keeps the default start and end, so switching to "Start to end"
            // shows the whole member.
            case PrecastExtent.FullLength:
                IsFullLength = true;
                break;
            case PrecastExtent.Between between:
                var start = between.Start_m;
                var end = between.End_m;
                IsFullLength = false;
                Start_m = start;
                End_m = end;
                break;
        }
    }

    private void FillAcross(PrecastPlacement across)
    {
        switch (across)
        {
            // A full-width load keeps the default strip, offset 0 and width NewStripWidth_m.
            case PrecastPlacement.FullWidth:
                IsFullWidth = true;
                break;
            case PrecastPlacement.Strip strip:
                var offset = strip.Offset_m;
                var width = strip.Width_m;
                IsFullWidth = false;
                Offset_m = offset;
                Width_m = width;
                break;
        }
    }
}
