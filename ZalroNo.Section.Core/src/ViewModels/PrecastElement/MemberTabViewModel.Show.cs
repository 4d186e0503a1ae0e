/*
 * Fills the member tab's displayed state from a precast member, its run state and the project
 * basis, and turns typed names and lengths into store edits. Show is the entry point: it checks
 * the member id, then refreshes three layers of state, each only when its inputs changed. The
 * header layer runs when the member instance differs or a refresh is forced. The basis layer
 * (initial stress, inherited values, refusals, section pages) also runs when the basis changes.
 * The verdict and grid layer also runs when the run state changes. Member, Run and Basis hold what
 * was last shown so these comparisons can skip work. Backing fields are written through
 * RaiseAndSetIfChanged with the property's name, which bypasses the public setters that would
 * otherwise send edits back to the store.
 */
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;

using ReactiveUI;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>
    /// Called only from Show on a refresh; every editable value is written to its backing field
    /// rather than through its setter, so showing a member never sends an edit of its own.
    /// </summary>
    private void ShowHeader(PrecastMember member)
    {
        ConcreteGradeNotStated = member.Section.ConcreteGradeIsNotStated();
        Concrete = ConcreteGradeNotStated ? "not stated" : member.Section.Concrete.Grade.Name;
        ShowConcreteGrade(member);
        ShowTopping(member);
        ShowSection(member);
        var release = member.Section.Prestressing.StrandRelease;
        ReleaseChipParts = PrecastElementCopy.ReleaseChipParts(release);
        // Rebuilt on every header show; each offered release becomes an option, and only the one
        // equal to the member's current release is marked chosen.
        Releases = [.. OfferedReleases.Select(offered => new StrandReleaseOption(offered, offered == release))];
        CreepCountedFromOptions = [.. CreepCountedFromOption.Offered.Select(offered => new CreepCountedFromOption(offered, offered == member.Stages.Transfer.CreepCountedFrom))];
        _releaseTensileStrengthValue = this.RaiseAndSetIfChanged(ref _releaseTensileStrengthValue, member.Section.Prestressing.ReleaseTensileStrength_MPa, nameof(ReleaseTensileStrengthValue));
        _heatCuringRiseValue = this.RaiseAndSetIfChanged(ref _heatCuringRiseValue, member.HeatCuringRise_K, nameof(HeatCuringRiseValue));
        _selfWeightFactorAtReleaseValue = this.RaiseAndSetIfChanged(ref _selfWeightFactorAtReleaseValue, member.SelfWeightFactorAtRelease, nameof(SelfWeightFactorAtReleaseValue));
        _checksSpallingAtRelease = this.RaiseAndSetIfChanged(ref _checksSpallingAtRelease, member.ChecksSpallingAtRelease, nameof(ChecksSpallingAtRelease));
        // The release tensile strength box is read only for hollow-core geometry; every other
        // geometry hides it.
        ReadsReleaseTensileStrength = member.Section.Geometry is Core.State.HollowCoreGeometryState;
        ShowProducersOwnPattern(member);
        ShowOwnStrandRows(member);
        ShowFire(member);
        var exposure = member.Exposure;
        Exposure = exposure.Class.ToString();
        ExposureClassOptions = [.. Enum.GetValues<ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClass>().Select(offered => new ExposureClassOption(offered, offered == exposure.Class))];
        // A stated width of null gives no note and an empty box.
        MaxCrackWidthNote = StatedWidthOf(member) is { } mm ? PrecastElementCopy.CrackWidthInMm(mm) : null;
        _maxCrackWidthValue = this.RaiseAndSetIfChanged(ref _maxCrackWidthValue, StatedWidthOf(member), nameof(MaxCrackWidthValue));
        var transfer = member.Stages.Transfer;
        TransferAgeRefusal = null;
        // The shadow takes the stated strength only when the basis is by strength; under a by-age
        // basis it keeps whatever it held before.
        if (transfer.Basis is TransferBasis.ByStrength byStrength)
        {
            _statedStrengthShadow_MPa = byStrength.CharacteristicStrength_MPa;
        }
        var strengthNotStated = StrengthAtTransferNotStatedOn(member);
        // A member whose strength at transfer is not stated is shown as by strength even when its
        // basis is by age.
        IsTransferByStrength = transfer.Basis is TransferBasis.ByStrength || strengthNotStated;
        // When only a stated strength runs on this member, the age option is left out and a single
        // chosen "Stated" option is offered.
        TransferBases = OnlyAStatedStrengthRunsOn(member)
            ? [new TransferBasisOption("Stated", true, true)]
            : [new TransferBasisOption("From age", false, !IsTransferByStrength), new TransferBasisOption("Stated", true, IsTransferByStrength)];
        _transferAgeValue = this.RaiseAndSetIfChanged(ref _transferAgeValue, transfer.Basis.AgeAtTransfer_days, nameof(TransferAgeValue));
        _transferStrengthValue = this.RaiseAndSetIfChanged(ref _transferStrengthValue, StatedStrengthOf(member), nameof(TransferStrengthValue));
        _allowsTransferCompressionIncrease = this.RaiseAndSetIfChanged(ref _allowsTransferCompressionIncrease, transfer.AllowPretensionedTransferCompressionIncrease, nameof(AllowsTransferCompressionIncrease));
        TransferStrengthReading = PrecastElementCopy.TransferStrengthLine(transfer.Basis, PrestressPremises.For(member.Section.Prestressing).StrengthAtTransferOrigin);
        TransferNote = PrecastElementCopy.TransferNote(transfer.Basis, PrestressPremises.For(member.Section.Prestressing).StrengthAtTransferOrigin, transfer.AllowPretensionedTransferCompressionIncrease);
        // The age message wins only when the strength is not stated, the age does not yield a
        // strength, and the strand pattern is not a published one. Otherwise the premise's own
        // strength text is used, and, failing that, a note on the chosen age, but only for a
        // by-age basis set by the engineer.
        TransferStrengthSource = strengthNotStated && !DesignCodes.Eurocode2.Materials.ConcreteAtAge.StrengthFollowsFromTheAge(transfer.Basis.AgeAtTransfer_days) && member.Section.Prestressing.StrandPattern is not Core.State.StrandPatternOrigin.Published
            ? PrecastElementCopy.TransferAgeGivesNoStrength(transfer.Basis.AgeAtTransfer_days)
            : PrestressPremises.For(member.Section.Prestressing).StrengthAtTransfer
                ?? (transfer is { Basis: TransferBasis.ByAge byAge, BasisSetBy: TransferBasisSetBy.Engineer } ? PrecastElementCopy.TransferFromAgeChosen(byAge.AgeAtTransfer_days) : null);
        // An app-default age needs no source line; an engineer's age is labelled as kept across
        // drawing changes.
        TransferAgeSource = transfer.AgeSetBy switch
        {
            TransferAgeSetBy.AppDefault => null,
            TransferAgeSetBy.Engineer => "Age typed here; it stays when the drawing changes.",
        };
    }

    /// <summary>
    /// Each value here may come from the member or fall back to the project basis; every note is
    /// built from the member's own value beside the basis value so it can say which applies.
    /// </summary>
    private void ShowInherited(PrecastMember member, PrecastBasis basis)
    {
        var cement = member.CreepShrinkage.CementClass;
        CementClassNote = PrecastElementCopy.CementClassNote(cement, basis.CementClass);
        CementClassNotStated = !member.CementClassOver(basis).HasValue;
        Cement = PrecastElementCopy.CementValue(member.CementClassOver(basis));
        CementClasses = CementClassOption.For(cement, basis.CementClass);
        CreepCountedFromNote = CreepCountedFromNoteOf(member, member.CementClassOver(basis));
        var edges = member.FreeEdgesOver(basis);
        FreeEdges = PrecastElementCopy.FreeEdgesLabel(edges);
        FreeEdgesNote = PrecastElementCopy.FreeEdgesNote(member.FreeEdges, basis.FreeEdges);
        FreeEdgesNotStated = edges == PrecastFreeEdges.NotStated;
        FreeEdgesOptions = FreeEdgesOption.For(member.FreeEdges, basis.FreeEdges);
        var ownHumidity = HasOwnHumidity(member);
        var humidity = member.CreepShrinkage.RelativeHumidity.Over(basis.RelativeHumidity);
        HumidityFigure = PrecastElementCopy.HumidityRange(humidity);
        // The tag is given the number of stages excluding the drawn stage.
        HumidityTag = PrecastElementCopy.HumidityTag(humidity, Stages.InOrder.Count(stage => stage != Grid.DrawnStage));
        HumidityByStage = PrecastElementCopy.HumidityByStage(humidity);
        // Humidity counts as not stated exactly when no range figure can be built.
        HumidityNotStated = HumidityFigure == null;
        HumiditySources = [new HumiditySourceOption("Project", false, !ownHumidity), new HumiditySourceOption("Own value", true, ownHumidity)];
    }

    /// <summary>
    /// With a by-strength transfer and a known cement class, the note follows the member's creep
    /// choice: the matured age is evaluated from the stated strength, the concrete grade and the
    /// cement's time-development coefficient, while the clock age uses the age at transfer. Without
    /// either, a fixed explanation is returned.
    /// </summary>
    private static string CreepCountedFromNoteOf(PrecastMember member, ZalroNo.DesignCodes.Eurocode2.Materials.CementClass? cement) =>
        member.Stages.Transfer.Basis is TransferBasis.ByStrength byStrength && cement is { } known
            ? member.Stages.Transfer.CreepCountedFrom switch
            {
                CreepFromTransferAge.MaturedAge => PrecastElementCopy.CreepCountedFromMatured(
                    DesignCodes.Eurocode2.Materials.ConcreteAtAge.MaturedAge(
                        byStrength,
                        member.Section.Concrete.Grade,
                        DesignCodes.Eurocode2.EC2Formulas.s_time_development(known), statedSource: null).Evaluate()),
                CreepFromTransferAge.ClockAge => PrecastElementCopy.CreepCountedFromRelease(byStrength.AgeAtTransfer_days),
            }
            : "Matured age is when the concrete reaches the stated strength at transfer.";

    /// <summary>
    /// Refusals come from the member's profile over the basis; an empty set clears the refused
    /// flag, the summary and the message together.
    /// </summary>
    private void ShowRefusals(PrecastMember member, PrecastBasis basis)
    {
        var refusals = SectionMember.ProfileRefusals(member.Profile(basis));
        Refusals = refusals;
        IsRefused = !refusals.IsEmpty;
        ProfileRefusal = refusals.IsEmpty ? null : PrecastElementCopy.Refused(refusals);
        RefusalReasons = [.. refusals.Select(PrecastElementCopy.RefusalReason)];
        // Reasons are joined with single spaces; null rather than an empty string when there are
        // none.
        RefusalMessage = RefusalReasons.IsEmpty ? null : string.Join(" ", RefusalReasons);
    }
    /// <summary>
    /// Typed names are shown at once, then either kept as a pending rename or reverted to the
    /// stored name.
    /// </summary>
    public string NameValue
    {
        get => _nameValue;
        set
        {
            // Nothing happens when the text is unchanged or no member has been shown yet.
            if (value == _nameValue || Member is not { } current)
            {
                return;
            }
            // The typed text is raised first so the box reflects it before any reversion below.
            _nameValue = this.RaiseAndSetIfChanged(ref _nameValue, value);
            NameRefusal = null;

            // Text that differs from the stored name only by surrounding spaces, such as "B1 " for
            // "B1", sends no edit and puts the stored name back in the box.
            if (value.Trim() == current.Name)
            {
                _nameValue = this.RaiseAndSetIfChanged(ref _nameValue, current.Name);
            }
            else if (_store.Current.NameRefusal(MemberId, value) is { } refusal)
            {
                // A refused name shows its reason and puts the stored name back.
                NameRefusal = PrecastElementCopy.NameRefused(refusal);
                _nameValue = this.RaiseAndSetIfChanged(ref _nameValue, current.Name);
            }
            else
            {
                // The edit rechecks the member's existence and the name against the project it is
                // applied to, returning that project unchanged if either check fails by then.
                _store.Edit(
                    EditDescriptors.RenamePrecastMember(current.Name, value.Trim()),
                    project => project.Find(MemberId) is not null && project.NameRefusal(MemberId, value) is null
                        ? project.Renaming(MemberId, value)
                        : project);
            }
        }
    }

    /// <summary>
    /// A typed length becomes an edit only when it changes the length, leaves every support covered
    /// and still fits the debonded lengths; anything else reverts the box.
    /// </summary>
    public double? LengthValue
    {
        get => _lengthValue;
        set
        {
            if (value == _lengthValue || Member is not { } current)
            {
                return;
            }
            _lengthValue = this.RaiseAndSetIfChanged(ref _lengthValue, value);
            // A null length skips the support check.
            var left = value is { } now ? current.SupportLeftBehindAt(now) : null;

            // Typing the current length, for example 12.0 over a stored 12.0, falls to the else
            // branch with no refusal and simply resets the box.
            if (value is { } length && length != current.Length_m && left is null && current.DebondingFits(length))
            {
                LengthRefusal = null;
                // Routed through EditMemberReseedingStarterSteel rather than a plain member edit.
                EditMemberReseedingStarterSteel(
                    EditDescriptors.SetPrecastMemberLength(current.Name), member => member.WithLength(length));
            }
            else
            {
                // A support left uncovered is reported before a debonding misfit; a blank or
                // unchanged length leaves no refusal.
                LengthRefusal = value is { } lengthNow && left is { } uncovered
                    ? PrecastElementCopy.LengthLeavesASupport(lengthNow, current.Length_m, uncovered, current.Stages.SupportsAt(uncovered))
                    : value is { } typed && !current.DebondingFits(typed)
                        ? "Enter a member length greater than the sum of the debonded lengths on each strand."
                        : null;
                // The box goes back to the stored length whenever the typed one is not applied.
                _lengthValue = this.RaiseAndSetIfChanged(ref _lengthValue, current.Length_m);
            }
        }
    }

    /// <summary>A length typed as text that is not a number; the value, which may be blank, is unchanged.</summary>
    public void RefuseLengthText(string typed) => LengthRefusal = PrecastElementCopy.LengthNotANumber(typed);

    /// <summary>Open the length box for editing.</summary>
    internal void OpenLength() => IsLengthOpen = true;

    /// <summary>
    /// A normal show refreshes the member-dependent parts only when a different member instance
    /// arrives.
    /// </summary>
    public void Show(PrecastMember member, MemberRunState run, PrecastBasis basis) =>
        Show(member, run, basis, again: false);

    /// <summary>Show the member again, refreshing the tab even when the member is unchanged.</summary>
    public void ShowAgain(PrecastMember member, MemberRunState run, PrecastBasis basis) => Show(member, run, basis, again: true);

    /// <summary>
    /// Shared body of Show and ShowAgain; again forces the header refresh and makes the grid use
    /// ShowAgain.
    /// </summary>
    private void Show(PrecastMember member, MemberRunState run, PrecastBasis basis, bool again)
    {
        // A tab is bound to one member id and refuses to show any other.
        if (member.Id != MemberId)
        {
            throw new System.ArgumentException($"Tab {MemberId} cannot show member {member.Id}.", nameof(member));
        }
        // Compared by reference, so an equal but newly built member still refreshes the header.
        var refresh = again || !ReferenceEquals(member, Member);
        // The assumptions view model is built on the first show and handed to both the table and
        // the panel; later shows only update it.
        if (Assumptions == null)
        {
            Assumptions = new(member, basis, EditMember);
            Table.Assumptions = Assumptions;
            Panel.Assumptions = Assumptions;
        }
        else
        {
            Assumptions.Show(member, basis);
        }

        if (refresh)
        {
            Member = member;
            Header = member.Name;
            _nameValue = this.RaiseAndSetIfChanged(ref _nameValue, member.Name, nameof(NameValue));
            Length = PrecastElementCopy.LengthValue(member.Length_m);
            _lengthValue = this.RaiseAndSetIfChanged(ref _lengthValue, member.Length_m, nameof(LengthValue));
            (Profile, ProfileSource) = PrecastElementCopy.ProfileOf(member.Section.Geometry);
            ProducerAfterProfile = PrecastElementCopy.AfterProfile(ProfileSource);
            StrandsParts = PrecastElementCopy.StrandsParts(member.Section);
            Strands = PrecastElementCopy.Plain(StrandsParts);
            StrandsChipParts = PrecastElementCopy.StrandsChipParts(member.Section);
            ShowHeader(member);
        }

        // The run is compared by reference and the basis by value equality.
        var runChanged = !ReferenceEquals(run, Run);
        var basisChanged = !Equals(basis, Basis);
        if (refresh || basisChanged)
        {
            var knowledge = PrestressPremises.For(member.Section.Prestressing);
            InitialStressSource = PrecastElementCopy.InitialStressSource(knowledge, member.Section.Kind);
            InitialStressOffer = knowledge.InitialStressOffer is { } drawingOffer ? PrecastElementCopy.InitialStressOffer(drawingOffer) : null;
            InitialStressNote = PrecastElementCopy.InitialStressNote(member.Section.Prestressing);
            InitialStressNotStated = InitialStressNotStatedOn(member);
            StrandGradeSource = knowledge.StrandGrade;

            // The per-strand flag is switched on here when the stress was typed per strand but is
            // never switched off by a show.
            if (knowledge.InitialStressOrigin is InitialStressOrigin.TypedPerStrand)
            {
                _initialStressPerStrand = this.RaiseAndSetIfChanged(ref _initialStressPerStrand, true, nameof(InitialStressPerStrand));
            }
            // The range hint appears only while a single initial stress applies to all strands.
            InitialStressHint = _initialStressPerStrand ? null : "1000-1100";
            _initialStressValue = this.RaiseAndSetIfChanged(ref _initialStressValue, ShownInitialStress(member), nameof(InitialStressValue));
            ShowInherited(member, basis);
            ShowRefusals(member, basis);
            ShowSectionPages(member, basis);
            // A refused profile never also reports having no strands.
            HasNoStrands = member.Section.Prestressing.Layout.IsEmpty && !IsRefused;
            Drawing.ShowProfileRefusal(IsRefused ? PrecastElementCopy.RefusalLabels(Refusals) : null);
            // Cut refusals are skipped while the whole profile is refused, so the drawing shows
            // one kind of refusal at a time.
            Drawing.ShowCutRefusals(IsRefused ? System.Collections.Immutable.ImmutableArray<CutRefusal>.Empty : PrecastCutRefusals.Of(member, basis));
        }

        if (refresh || runChanged || basisChanged)
        {
            Run = run;
            var standing = MemberStanding.Of(member, basis, run);
            var verdict = MemberVerdictSurface.Of(standing);
            // The settled verdict survives a run in progress or a cancelled run, is replaced after
            // a finished run, and is cleared when the member has not run or faulted.
            _settled = run switch
            {
                MemberRunState.Ran => verdict,
                MemberRunState.Running or MemberRunState.Cancelled => _settled,
                MemberRunState.NotRun or MemberRunState.Faulted => null,
            };
            Standing = verdict;
            _needsInputsNow = !IsRefused && standing.Verdict is MemberVerdict.NotRun;
            // While the inputs card is being edited, a need for inputs stays raised even after the
            // current verdict no longer asks for them.
            NeedsInputs = _needsInputsNow || (EditsInputsCard && NeedsInputs);
            NeedsHumidity = NeedsInputs && standing.Verdict is MemberVerdict.NotRun { NoHumidity: true };
            NeedsCementClass = NeedsInputs && standing.Verdict is MemberVerdict.NotRun { NoCementClass: true };
            NeedsFreeEdges = NeedsInputs && standing.Verdict is MemberVerdict.NotRun { NoFreeEdges: true };
            Status = verdict.Status;
            StatusFails = verdict.StatusFails;
            CardTitle = IsRefused ? "Refused" : PrecastElementCopy.CardTitle(run);
            // A refused member shows its refusal reasons; otherwise the run's lines are followed
            // by any remedy for a not-run verdict.
            CardLines = IsRefused
                ? RefusalReasons
                : [.. PrecastElementCopy.CardLines(run), .. PrecastElementCopy.NotRunRemedy(standing.Verdict, member.Section)];
            // Stored only after all basis-dependent values are built, so the next show compares
            // against the basis actually shown.
            Basis = basis;
            Grid.Verdict = standing.Verdict;
            if (again)
            {
                Grid.ShowAgain(member, basis, StageGridRun.Of(run));
            }
            else
            {
                Grid.Show(member, basis, StageGridRun.Of(run));
            }
            ShowReading(run, basis, standing.Verdict);
            // The growth chart is empty when the concrete grade or the cement class is missing;
            // otherwise it counts creep from the matured age only when the current result carries
            // a matured age at transfer.
            TransferStrengthGrowth = member.Section.ConcreteGradeIsNotStated()
                || member.CementClassOver(basis) is not { } cement
                    ? Charts.ChartSpec.Empty
                    : Projections.StrengthGrowthChart.For(
                        member.Section.Concrete.Grade,
                        DesignCodes.Eurocode2.EC2Formulas.s_time_development(cement),
                        member.Stages.Transfer.Basis,
                        Core.State.PrestressPremises.For(member.Section.Prestressing).StrengthAtTransferOrigin,
                        creepCountsFromTheMaturedAge: _result?.Member.Ageing[Stage.Transfer].MaturedAgeAtTransfer != null);
        }
    }
}
