namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Member;

/// <summary>
/// Re-derives what each control offers from the draft: the kinds, families and categories on offer, the
/// extent and placement choices, the fields the picked kind shows, and the stage window.
/// </summary>
public sealed partial class LoadEditorViewModel
{
    private void Refresh()
    {
        // The finally block resets the flag even if a derivation throws, so later edits are not
        // silently ignored.
        _refreshing = true;
        try
        {
            // A freshly built array is a new instance even when its items are equal. Kept hands
            // back the shown array in that case, so no change is raised for it.
            Kinds = Kept(Kinds, [.. _offeredKinds.Select(kind => new LoadKindOption(kind, kind == Kind))]);
            Families = Kept(Families, [.. LoadFamily.Offered.Select(family => new LoadFamilyOption(family, family == Family))]);

            // A family with more than one category offers them as a sub-list; a single-member family
            // already names its one category.
            (HasSubcategories, Subcategories) = Family is { Members: { Length: > 1 } members }
                ? (true, Kept(Subcategories, [.. members.Select(choice => new LoadSubcategoryOption(choice, choice == Category))]))
                : (false, Kept(Subcategories, []));

            // The two alternatives are equal in kind — a picked one is highlighted, not moved.
            Extents = Kept(Extents, [new(true, "Full length", IsFullLength), new(false, "Start to end", !IsFullLength)]);
            Placements = Kept(Placements, [new(true, "Full width", IsFullWidth), new(false, "Strip", !IsFullWidth)]);

            IsCategoryMissing = Category is null;
            CategoryLine = Category?.Line() ?? "Pick a category";
            TakesTypedPsi = Category?.TakesTypedPsi ?? false;

            Unit = Kind.Unit;
            IsTrapezoid = Kind is LoadKind.Trapezoid;
            IsPoint = Kind is LoadKind.Point;

            OffersFullWidth = Kind.OffersFullWidth;
            IsLedgeReaction = Kind is LoadKind.LedgeReaction;
            // The strip fields show for every kind but a ledge reaction, unless full width is both
            // offered and picked. A kind that does not offer full width therefore shows them even
            // while IsFullWidth is true.
            ShowsStrip = !IsLedgeReaction && !(Kind.OffersFullWidth && IsFullWidth);

            // A ledge's reaction field shows only where the section has that ledge.
            ShowsLeftLedge = IsLedgeReaction && _hasLeftLedge;
            ShowsRightLedge = IsLedgeReaction && _hasRightLedge;

            // Stage 2: the stage drop-downs follow the window the page is drawn over, its start and end
            // marked.
            var window = ActingWindow();
            // With no window, the stage drop-downs are hidden and their lists are empty.
            HasWindow = window is not null;
            FromStages = Kept(FromStages, window is { } from ? [.. Stages.InOrder.Select(stage => new LoadStageOption(stage, stage == from.Start))] : []);
            ToStages = Kept(ToStages, window is { } to ? [.. Stages.InOrder.Select(stage => new LoadStageOption(stage, stage == to.End))] : []);
        }
        finally { _refreshing = false; }
    }

    /// <summary>The fresh options only where they differ, so an unchanged list is not raised again.</summary>
    private static ImmutableArray<T> Kept<T>(ImmutableArray<T> shown, ImmutableArray<T> fresh) where T : notnull
        => shown.SequenceEqual(fresh) ? shown : fresh;
}
