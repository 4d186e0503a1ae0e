using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One not-checked finding: the affected check, the stages it arose at,
/// a tooltip holding the clause and the reason, and the sentence a screen
/// reader announces for the row.
/// </summary>
public sealed record NotCheckedRowViewModel(
    string Name,
    string Stages,
    string Tooltip,
    string AutomationName)
{
    /// <summary>
    /// A row built from the pieces a finding carries: the owning check's
    /// short name and clause, the stages it arose at (none for a
    /// member-scope check), and the reason the check could not be done.
    /// </summary>
    internal static NotCheckedRowViewModel Of(
        string name,
        string clause,
        ImmutableArray<string> stages,
        string reason)
    {
        // An empty stage list, as for a member-scope check, joins to an empty label.
        var stagesLabel = string.Join(", ", stages);
        // The tooltip and the screen-reader sentence share this one flattened reason, so the two
        // cannot drift apart.
        var why = InlineMathPlainText.Flatten(reason);
        // The reason sits on its own line below the name and clause.
        var tooltip = $"{name}, {ResultText.Clause(clause)}{System.Environment.NewLine}{why}";
        return new NotCheckedRowViewModel(
            name,
            stagesLabel,
            tooltip,
            GoverningTableCopy.RowName(name, stagesLabel, "", "", why));
    }
}
