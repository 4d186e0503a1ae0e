using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Projections;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// One entry in the grade picker's list.
/// </summary>
/// <remarks>
/// The list is a flat set of these, so each one keeps its own shape. A header is one
/// record, the thing it describes another.
/// </remarks>
public abstract record GradeListItem;

/// <summary>
/// A library's name, written once, above the grades taken from it.
/// </summary>
/// <param name="LibraryName">The library the grades beneath it are read from.</param>
/// <param name="Reference">The standard or book the library cites.</param>
/// <param name="MatchCount">How many grades in the list come from this library.</param>
/// <param name="FlagCode">The flag the library belongs to.</param>
/// <param name="InForce">The period in which the library is in force.</param>
/// <param name="IsFirst">Whether this header opens the list, so it needs no rule above it.</param>
public sealed record GradeListSection(
    string LibraryName,
    string Reference,
    int MatchCount,
    string FlagCode,
    InForcePeriod InForce,
    bool IsFirst) : GradeListItem
{
    /// <summary>"1 grade" beside a one-grade library, "2 grades" otherwise.</summary>
    public string MatchCountLabel => MatchCount == 1 ? "1 grade" : $"{MatchCount} grades";

    public string InForceLabel => InForcePeriodCopy.Heading(InForce);
}

/// <summary>
/// One grade, as a user would select it.
/// </summary>
/// <param name="Grade">The grade this row offers.</param>
/// <param name="IsSelected">Whether <paramref name="Grade"/> is the one the analysis is using.</param>
/// <param name="Actions">What a user who maintains the library may do to the grade, when the picker is managing it.</param>
public sealed record GradeListRow(
    GradeChoice Grade,
    bool IsSelected,
    GradeRowActions? Actions) : GradeListItem;

/// <summary>
/// What a user who maintains the grade library may do to the row they are looking at.
/// </summary>
/// <remarks>
/// Present only on a custom grade in a library the host manages. Each label names the
/// grade, because a screen reader meets a row as the grade's name followed by whatever
/// follows it in reading order. The commands are carried out by whoever owns the library,
/// not by the picker.
/// </remarks>
/// <param name="EditLabel">The label naming the grade, for editing it.</param>
/// <param name="DuplicateLabel">Likewise, for copying the grade.</param>
/// <param name="RemoveLabel">Likewise, for removing the grade.</param>
/// <param name="Edit">The row's grade, settling to the grade it is made into.</param>
/// <param name="Duplicate">The row's grade, settling to the copy.</param>
/// <param name="Remove">The row's grade, settling to removal.</param>
public sealed record GradeRowActions(
    string EditLabel,
    string DuplicateLabel,
    string RemoveLabel,
    ReactiveCommand<GradeChoice, GradeChoice> Edit,
    ReactiveCommand<GradeChoice, GradeChoice> Duplicate,
    ReactiveCommand<GradeChoice, GradeChoice> Remove)
{
    /// <summary>
    /// The row's actions, for the grade the row offers, when the user may edit it.
    /// </summary>
    /// <param name="grade">The grade the row offers.</param>
    /// <param name="hostManagesTheLibrary">Whether those grades can be changed at all.</param>
    /// <param name="edit">The host's edit command.</param>
    /// <param name="duplicate">The host's duplicate command.</param>
    /// <param name="remove">The host's remove command.</param>
    public static GradeRowActions? For(
        GradeChoice grade,
        bool hostManagesTheLibrary,
        ReactiveCommand<GradeChoice, GradeChoice> edit,
        ReactiveCommand<GradeChoice, GradeChoice> duplicate,
        ReactiveCommand<GradeChoice, GradeChoice> remove)
        => grade.IsCustom && hostManagesTheLibrary
            ? new GradeRowActions(
                EditLabel: "Correct " + grade.Name,
                DuplicateLabel: "Duplicate " + grade.Name,
                RemoveLabel: "Remove " + grade.Name,
                Edit: edit,
                Duplicate: duplicate,
                Remove: remove)
            : null;
}

/// <summary>
/// Says what the picker is looking at, in plain terms.
/// </summary>
/// <param name="Designation">What was typed and what, if anything, it means.</param>
public sealed record GradeListNotice(RecognisedDesignation? Designation) : GradeListItem
{
    /// <summary>"Recognised designation".</summary>
    public string Heading => "Recognised designation";

    /// <summary>
    /// The sentence the heading leads to, for the recognised designation.
    /// </summary>
    public string? CallToAction => RecognisedDesignationCopy.CallToAction(Designation!.Designation);
}
