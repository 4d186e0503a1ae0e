using ZalroNo.Section.Core.Services.Navigation;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What one "not checked" row offers the engineer, at most one per row. The label sits on the base
/// so the display string cannot drift away from the action it names.
/// </summary>
public abstract record NotCheckedAction
{
    /// <summary>
    /// Private, so only the records nested here can derive; the actions are exactly these three,
    /// and a switch over them can list every case.
    /// </summary>
    private NotCheckedAction(string label)
    {
        Label = label;
    }

    /// <summary>
    /// Get-only and set once in the constructor, so a with-expression cannot change it.
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// Stepping to another page: which one, and what the row calls it.
    /// </summary>
    public sealed record GoToPage : NotCheckedAction
    {
        /// <summary>
        /// Internal, so only this assembly can build an action.
        /// </summary>
        internal GoToPage(NavDestination page, string label) : base(label)
        {
            Page = page;
        }

        public NavDestination Page { get; }
    }

    /// <summary>
    /// Switching on the chord adequacy check.
    /// </summary>
    public sealed record TurnOnChordAdequacy : NotCheckedAction
    {
        internal TurnOnChordAdequacy(string label) : base(label)
        {
        }
    }

    /// <summary>
    /// Letting restraint crack widths actually be checked.
    /// </summary>
    public sealed record TurnOnRestraintCrackWidth : NotCheckedAction
    {
        internal TurnOnRestraintCrackWidth(string label) : base(label)
        {
        }
    }
}
