namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// While the project isn't checking strand cover and spacing and the user hasn't dismissed the note, which kind of
/// placed steel an edit raised on a member (<see cref="RaisedBy"/>). Null where either doesn't hold.
/// </summary>
/// <remarks>
/// Strands are looked at before bars, member by member; members the earlier project doesn't have are skipped.
/// </remarks>
public static class StrandCoverNote
{
    public static PlacedSteelKind? RaisedBy(PrecastProject before, PrecastProject after)
    {
        // Returning early means nothing is walked while the note isn't due.
        if (!IsStillDue(after))
        {
            return null;
        }

        foreach (var member in after.Members)
        {
            var previous = before.Find(member.Id);
            if (previous is null)
            {
                continue;
            }

            // The counts must go up, since equal or fewer raises nothing. A member that gained
            // both kinds reports Strands. The first changed member in the later project's order
            // decides.
            if (member.Section.PlacedStrands > previous.Section.PlacedStrands)
            {
                return PlacedSteelKind.Strands;
            }

            if (member.Section.PlacedBars > previous.Section.PlacedBars)
            {
                return PlacedSteelKind.Bars;
            }
        }

        return null;
    }

    public static bool IsStillDue(PrecastProject project) =>
        !project.ChecksStrandCoverAndSpacing && !project.StrandCoverNoteDismissed;
}
