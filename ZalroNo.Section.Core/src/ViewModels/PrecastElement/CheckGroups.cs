#pragma warning disable MA0048

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.Core.ViewModels.Results;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The groups a governing panel runs its checks into: the ones that fail (or could not
/// be checked at all), then the ones that were not checked at all, then the ones that
/// pass, then those that state a figure without judging it.
/// </summary>
internal static class CheckGroups
{
    /// <summary>Checks that fail, and those whose geometry would not let them be checked.</summary>
    public const int Failing = 0;

    /// <summary>Groups that were not checked at all.</summary>
    public const int NotRun = 1;

    /// <summary>Checks that pass.</summary>
    public const int Passing = 2;

    /// <summary>Checks that state a figure without judging it.</summary>
    public const int Information = 3;

    public static int Of(GoverningRow row)
    {
        // Order matters here: a row that fails but also has an absence goes to Failing, not
        // NotRun.
        if (row.FailsOrCouldNotBeChecked) return Failing;
        if (row.Absent is not null) return NotRun;

        // There is no default arm, so any other standing throws a SwitchExpressionException.
        return row.Check.Standing switch
        {
            RowStanding.Judged => Passing,
            RowStanding.Information => Information,
        };
    }

    /// <summary>
    /// Groups the checks and, within each group, brings the cracking checks together at the
    /// place of the first of them: the cracking check first, then the crack control at the
    /// top face, then the other crack control.
    /// </summary>
    public static IEnumerable<T> CrackingTogether<T>(IEnumerable<T> ordered, Func<T, GoverningRow> row)
    {
        // GroupBy yields the groups in the order their first member appears in the input, not in
        // group-number order.
        return ordered
            .GroupBy(item => Of(row(item)))
            .SelectMany(group =>
            {
                var members = group.ToList();
                int wanted = members.FindIndex(item => CrackingPlace(row(item).Check) != null);

                if (wanted < 0) return members;

                var justified = members
                    .Where(item => CrackingPlace(row(item).Check) is null)
                    .ToList();
                // Every item before the first cracking check is not a cracking check, so wanted is
                // still the right index once they are removed. For example, [A, C2, B, C0] gives
                // wanted 1, then [A, B], then [A, C0, C2, B].
                justified.InsertRange(wanted,
                    members.Where(item => CrackingPlace(row(item).Check) is not null)
                        .OrderBy(item => CrackingPlace(row(item).Check)));
                return justified;
            });
    }

    /// <summary>
    /// Crack control rows are told apart only by display name. Any one not named for the top face
    /// takes place 2.
    /// </summary>
    private static int? CrackingPlace(DesignCheckResult check) => check.CheckType switch
    {
        DesignCheckType.FlexuralCrackCheck => 0,
        DesignCheckType.MemberCrackedState =>
            check.DisplayName == MemberRowsCopy.CrackedStateAt("top") ? 1 : 2,
        _ => null
    };

    /// <summary>Whether two rows of the same check type carry the same information note.</summary>
    public static bool StatesTheSameNote(DesignCheckRowViewModel row, DesignCheckRowViewModel next)
    {
        return row.CheckType == next.CheckType
            && row.Result.Standing is RowStanding.Information { RowNote: var note }
            && next.Result.Standing is RowStanding.Information { RowNote: var theOtherNote }
            && note == theOtherNote;
    }

    /// <summary>The strongest reason any of the not-run checks has for having no figure.</summary>
    public static Absence? NoFigure(IEnumerable<GoverningRow> rows)
    {
        return Absence.Strongest(rows.Where(row => Of(row) == NotRun).Select(row => row.Absent)
            .OfType<Absence>());
    }

    /// <summary>
    /// The heading for the not-run group, said once for all of its panels when there are
    /// failing checks too and a reason for the missing figures is known.
    /// </summary>
    public static string? NotRunHeading(int failing, int notRun, Absence? noFigure)
    {
        // This returns null when either group is empty or no reason is known.
        return failing != 0 && notRun != 0 && noFigure is not null
            ? SectionPanelCopy.Group(SectionPanelCopy.NoFigure(noFigure), notRun)
            : null;
    }
}
