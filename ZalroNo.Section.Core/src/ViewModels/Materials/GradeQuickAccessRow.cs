using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// The quick-access row of the grade palette: at most <see cref="Count"/> tiles from the
/// catalog, then a "More..." door tile. An unlisted grade (<see cref="UnlistedGrade"/>),
/// or a selected grade that is not among the tiles, gets its own tile at the front so the
/// current choice stays visible.
/// </summary>
public static class GradeQuickAccessRow
{
    /// <summary>How many material tiles, at most, the quick-access row carries.</summary>
    public const int Count = 3;

    /// <summary>
    /// Builds the row's segments: the most relevant grades from the catalog when
    /// <paramref name="offersQuickAccess"/> is set, else none; an unlisted or otherwise
    /// missing selected grade is put in front, dropping the last tile when the row would
    /// grow past <see cref="Count"/>; the door tile always comes last.
    /// </summary>
    public static ImmutableList<GradeSegment> Build(IGradeCatalog catalog, GradeChoice? selected, UnlistedGrade? unlisted, bool offersQuickAccess)
    {
        // Only the catalog is required; selected and unlisted may be null.
        ArgumentNullException.ThrowIfNull(catalog);
        List<GradeSegment> row = offersQuickAccess
            ? catalog.MostRelevant(Count).Select(g => new GradeSegment(g.Id, g.Name, false)).ToList()
            : [];
        // An unlisted grade outranks the selection and always gets a tile. A selected grade gets
        // one only when its id has no tile yet.
        GradeSegment? standing = unlisted is not null ? new GradeSegment("__unlisted__", unlisted.Name, false, unlisted)
            : selected is not null && row.All(s => s.Value != selected.Id) ? new GradeSegment(selected.Id, selected.Name, false)
            : null;
        if (standing is not null)
        {
            row.Insert(0, standing);
            // The trim keeps the front tile. With three catalog tiles plus a standing one, the
            // third catalog tile is dropped, leaving standing, first, second.
            if (row.Count > Count) row.RemoveAt(row.Count - 1);
        }
        // The door comes after the trim, so the result holds at most Count + 1 segments and never
        // fewer than one.
        return [.. row, new GradeSegment("__more__", "More...", true)];
    }

    /// <summary>
    /// True while <paramref name="row"/> can still be shown as it is: no unlisted grade is
    /// held, the row is not empty, the grade held in <paramref name="selected"/> has a
    /// tile, and every tile other than the door still carries the name the
    /// <paramref name="catalog"/> gives its grade. Otherwise a fresh build is due.
    /// </summary>
    public static bool StillShows(ImmutableList<GradeSegment> row, IGradeCatalog catalog, GradeChoice? selected, UnlistedGrade? unlisted)
    {
        // A held unlisted grade always calls for a rebuild. A renamed catalog grade, or one the
        // catalog no longer finds, fails the name check.
        return unlisted is null && row.Count > 0
            && (selected is null || row.Any(s => s.Value == selected.Id))
            && row.All(s => s.IsDoor || catalog.Find(s.Value)?.Name == s.Label);
    }
}
