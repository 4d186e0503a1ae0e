using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A check the inputs never produced, carrying the input it waits on in
/// typed form so a caller maps the whole type to an action rather than
/// reading text back.
/// </summary>
public sealed record WaitingCheckViewModel(
    string Name,
    string Clause,
    string Stages,
    AwaitedInput Input)
{
    /// <summary>
    /// The phrase saying what is needed to complete the check (
    /// <c>"a concrete stress-block"</c>), derived from the typed input
    /// by the shared dictionary.
    /// </summary>
    public string Need => PrecastElementCopy.NeedsInput(Input);

    /// <summary>
    /// The lead text a check that still needs the engineer is shown with,
    /// placed before the noun so the colour is not the only thing saying it.
    /// </summary>
    public string Lead => "Needs the ";

    /// <summary>
    /// Gets the noun a waiting check is shown with, from the shared
    /// dictionary.
    /// </summary>
    public string Noun => PrecastElementCopy.AwaitedNoun(Input);

    /// <summary>Gets the status mark a waiting check is shown with.</summary>
    public StatusMark Mark { get; } = new StatusMark.Information();

    /// <summary>Gets the tip shown under the name.</summary>
    public string Tooltip => $"{Name}, {Clause}";

    /// <summary>
    /// Gets the one sentence a screen reader announces for this row: the
    /// row's name and the input it is waiting on, built from
    /// <see cref="Need"/> so the two cannot drift apart.
    /// </summary>
    public string AutomationName => $"{Name}: {Need}";

    /// <summary>
    /// The checks the inputs never produced, one per check and awaited
    /// input, with the stages it arose at set beside what it waits on.
    /// Only rows that cannot apply and whose absence is an unstated input
    /// are offered.
    /// </summary>
    internal static ImmutableArray<WaitingCheckViewModel> Of(
        IEnumerable<GoverningRow> every) =>
        every
            .Where(row => !row.CanApply)
            .Select(row => (Row: row, Waits: row.Absent as Absence.NotStated))
            .Where(pair => pair.Waits is not null)
            .GroupBy(pair => (Name: pair.Row.Check.DisplayName, pair.Waits!.Input))
            .Select(byCheck => new WaitingCheckViewModel(
                byCheck.Key.Name,
                ResultText.Clause(byCheck.First().Row.Check.Ec2Paragraph),
                string.Join(", ", byCheck.Select(pair => NotCheckedGroupViewModel.WhereOf(pair.Row.Place))
                    .Where(stage => stage.Length > 0).Distinct()),
                byCheck.Key.Input))
            .ToImmutableArray();
}
