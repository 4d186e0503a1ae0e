using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One row of the governing table: the check, where it governs, its combination, station and
/// percentage, and how it stands against its limit.
/// </summary>
public sealed partial class GoverningRowViewModel : ReactiveObject
{
    private readonly GoverningTableViewModel _table;

    internal GoverningRowViewModel(GoverningRow row, string safetyClass, string gammaD,
        GoverningTableViewModel table)
    {
        _table = table;
        Check = row.Check;
        Place = row.Place;
        Name = row.Check.DisplayName;
        CombinationEquationKey? equation = row.Equation;
        Where = WhereOf(row);
        // A worst case with no combination behind it has no equation to show for it.
        Combination = equation is null ? "" : row.Check.GoverningLoadCaseName;
        // Only the two place kinds are matched, so any other kind throws
        // SwitchExpressionException. A section row shows its station only when it is measured,
        // withholds its figure or could not be checked.
        X = Place switch { GoverningPlace.AtSection at when row.IsMeasured || row.Check.Standing.WithholdsFigure || MemberGap.CouldNotBeChecked(row.Check) => GoverningTableCopy.X_m(at.X_m), GoverningPlace.AtSection or GoverningPlace.OncePerMember => "" };
        // Like X, this matches only the two place kinds. A member-wide row is marked as having no
        // station rather than being left blank.
        XDoesNotApply = Place switch { GoverningPlace.OncePerMember => true, GoverningPlace.AtSection => false };
        Percent = ResultText.Eta(row.Check);
        // Test evidence overrides a withheld figure, so such a row still counts as having a
        // percentage slot.
        PercentDoesNotApply = row.Check.Standing.WithholdsFigure && !FamilyReading.PassesOnTestEvidenceAlone(row.Check);
        // The same bands the utilization overview sorts its entries into, so a colour moves with
        // the diagnosis and not with the percentage alone.
        Band = UtilizationBands.Classify(row.Check.Status, row.Check.Utilization, row.Check.Standing,
            row.Check.IsActivated, row.Check.FlaggedUtilization, UtilizationBands.DefaultWarning);
        // This is wider than FailsItself: a row that could not be checked is also flagged here.
        Fails = row.FailsOrCouldNotBeChecked;
        // A failing row is already told as failing; calling it not checked as well would say it twice.
        CouldNotBeChecked = row.CouldNotBeChecked && !row.Fails;
        DidNotRun = row.DidNotRun;
        // Only measured rows report a gap elsewhere. An unmeasured row's skips do not raise it.
        GapAtAnotherSection = row.IsMeasured && row.SkippedAtASection;
        // This is empty when no section was skipped. Otherwise it holds one reason per skipped
        // section, separated by "; ".
        NotRunWhy = string.Join("; ", row.NotRunAtASection.Select(PrecastElementCopy.Gap));
        FailsItself = row.Fails;  // the row whose own number is past its limit, not one that inherited a failure
        PassesOnAnotherBasis = FamilyReading.PassesOnTestEvidenceAlone(row.Check);
        // This reads PassesOnAnotherBasis, CouldNotBeChecked and Percent, so those must be set
        // first. Test evidence wins over "could not be checked", and a failing row falls through
        // to its percentage.
        Shown = PassesOnAnotherBasis ? "by test" : CouldNotBeChecked ? "could not be checked" : Percent;
        IsInformation = row.Check.Standing is RowStanding.Information;
        IsNotApplicable = row.IsNotApplicable;
        // Reason stays null for every row that is applicable.
        Reason = IsNotApplicable ? ReasonOf(row) : null;
        // This must follow Where and X. A member-wide row's X is empty, so its location carries
        // Where alone.
        Location = GoverningTableCopy.Located(Where, X);
        LocationShort = GoverningTableCopy.LocatedShort(X);
    }

    /// <summary>
    /// Takes the inspector's governing check once its results are in, and hands it this row's
    /// location, its pick command where the row sits at a section, whether it fails, and the
    /// check's torsion and end-bar readings.
    /// </summary>
    internal void Attach(InspectorCheck inspected)
    {
        Inspected = inspected;
        // Only a section row gets a pick command, because a member-wide row has no station to
        // pick.
        inspected.Locate(Location, LocationShort, Place is GoverningPlace.AtSection ? PickCommand : null);
        inspected.Fails = Fails;
        inspected.ReadTorsion(Check);
        inspected.ReadEndBars(Check);
    }

    /// <summary>The inspector's check for this row, once it has been attached.</summary>
    public InspectorCheck? Inspected { get; private set; }

    /// <summary>
    /// The source generator turns this into PickCommand, which Attach hands to the inspector.
    /// </summary>
    [ReactiveCommand]
    private void Pick() => _table.Pick(this);

    private static string WhereOf(GoverningRow row) =>
        row.Place switch
        {
            GoverningPlace.AtSection at => ResultText.Stage(at.Stage),
            GoverningPlace.OncePerMember => "Member",
        };

    /// <summary>The check this row reports.</summary>
    public ZalroNo.Section.DesignCodes.Checks.DesignCheckResult Check { get; }

    public GoverningPlace Place { get; }

    public string Name { get; }
    public string Where { get; }
    public string Combination { get; }
    public string X { get; }
    public string Percent { get; }

    /// <summary>
    /// True where the check withholds its figure and no test evidence carries it.
    /// </summary>
    public bool PercentDoesNotApply { get; }

    /// <summary>True where the governing row has no station of its own - a check once per member.</summary>
    public bool XDoesNotApply { get; }

    /// <summary>True where the check's standing is information only.</summary>
    public bool IsInformation { get; }

    /// <summary>True where the check passes on test evidence alone.</summary>
    public bool PassesOnAnotherBasis { get; }

    /// <summary>
    /// What the row shows: "by test" where test evidence carries it, "could not be checked" where
    /// the check could not be checked, and otherwise the percentage.
    /// </summary>
    public string Shown { get; }

    /// <summary>True where the check returned not applicable: no expression exists.</summary>
    public bool IsNotApplicable { get; }

    /// <summary>
    /// The reason a row has no percentage: the empty-state message for the check's status and
    /// disclosure, as plain text.
    /// </summary>
    internal static string ReasonOf(GoverningRow row) =>
        InlineMathPlainText.Flatten(DesignCheckNarrativeProjection.EmptyStateMessage(row.Check.Status, row.Check.Disclosure));

    public string? Reason { get; }

    public string Location { get; }
    public string LocationShort { get; }

    /// <summary>
    /// Where the row's figure sits against its limit: the bands the utilization overview sorts
    /// its entries into.
    /// </summary>
    public UtilizationBand Band { get; }

    /// <summary>True where the row fails or could not be checked.</summary>
    public bool Fails { get; }

    /// <summary>True where the table asked this row to be checked and the program never ran it.</summary>
    public bool DidNotRun { get; }

    /// <summary>True where a measured row was skipped at another section.</summary>
    public bool GapAtAnotherSection { get; }

    /// <summary>Why the check did not run at each section it was skipped at.</summary>
    public string NotRunWhy { get; }

    /// <summary>True where this check itself breached its limit, and not where one of its bars did.</summary>
    public bool FailsItself { get; }

    /// <summary>
    /// This is false wherever the row also fails, so a failure is never reported twice.
    /// </summary>
    public bool CouldNotBeChecked { get; }
}
