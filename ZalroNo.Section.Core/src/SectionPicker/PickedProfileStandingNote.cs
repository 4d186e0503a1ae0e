using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.SectionPicker
{
    /// <summary>
    /// Answers what the active section stands in relation to the entry the search
    /// highlights.
    /// </summary>
    public static class PickedProfileStandingNote
    {
        /// <summary>
        /// The standing note to print for <paramref name="highlighted"/> against
        /// <paramref name="section"/> — <c>null</c> when nothing is highlighted, when the
        /// active section isn't hollow core, or when the active section is not cited from
        /// the highlighted entry.
        /// </summary>
        public static string? For(SectionChoice? highlighted, GeometryState? section)
        {
            // Nothing highlighted, or a section that isn't hollow core, means there is no note.
            if (highlighted is null
                || section is not HollowCoreGeometryState hollowCore)
            {
                return null;
            }

            // The note belongs only to the entry the section is cited from. Any other highlighted
            // entry gets nothing.
            if (GeometryOriginStandings.CitedProfileId(hollowCore) != highlighted.Id)
            {
                return null;
            }

            return GeometryOriginStandings.Note(hollowCore);
        }
    }
}
