using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Materials.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Precast member ribbon "Member" tab: basis, concrete, edges of the beam, the fire action
/// and its class, exposure with the maximum crack width, and the stage at transfer.
/// </summary>
public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>The dynamic factor at release, null when not stated; only a figure from 1 up to
    /// but not including 2 is written to the member.</summary>
    public double? SelfWeightFactorAtReleaseValue
    {
        get => _selfWeightFactorAtReleaseValue;
        set
        {
            if (value == _selfWeightFactorAtReleaseValue) return;
            var member = Member;
            // With no member, the typed figure is not kept either, and the field keeps its old
            // value.
            if (member is null) return;
            // The typed figure is raised first and may be replaced just below, so a bound field
            // shows the entry and then snaps back when it is rejected.
            _ = this.RaiseAndSetIfChanged(ref _selfWeightFactorAtReleaseValue, value);

            // blank or outside 1 to 2: back to the member's own factor
            if (value is not { } typed || typed is < 1 or >= 2)
            {
                _ = this.RaiseAndSetIfChanged(ref _selfWeightFactorAtReleaseValue,
                    member.SelfWeightFactorAtRelease);
                return;
            }
            // A figure equal to the member's own makes no edit.
            if (typed == member.SelfWeightFactorAtRelease) return;
            EditMember(EditDescriptors.SetPrecastMemberSelfWeightFactorAtRelease(
                    member.Name, StageGridCopy.DynamicFactorFigure(typed)),
                current => current.WithSelfWeightFactorAtRelease(typed));
        }
    }

    /// <summary>
    /// The strength stressing is released at, in MPa, null when not stated; a figure that is not
    /// finite and positive falls back to the member's own.
    /// </summary>
    public double? ReleaseTensileStrengthValue
    {
        get => _releaseTensileStrengthValue;
        set
        {
            if (value == _releaseTensileStrengthValue) return;
            var member = Member;
            if (member is null) return;
            _ = this.RaiseAndSetIfChanged(ref _releaseTensileStrengthValue, value);
            var caught = member.Section.Prestressing.ReleaseTensileStrength_MPa;
            // A blank passes this check and goes on to clear the stated strength below. Zero,
            // negative and non-finite figures bring back the member's own.
            if (value is { } typed && (!double.IsFinite(typed) || !(typed > 0)))
            {
                _ = this.RaiseAndSetIfChanged(ref _releaseTensileStrengthValue, caught);
                return;
            }

            // Also covers a blank on a member with no stated strength, so nothing is edited.
            if (value == caught) return;
            var descriptor = value is { } stated
                ? EditDescriptors.SetPrecastMemberReleaseTensileStrength(
                    member.Name, PrecastElementCopy.ReleaseTensileStrengthInMpa(stated))
                : EditDescriptors.ClearPrecastMemberReleaseTensileStrength(member.Name);
            EditMember(descriptor, current => current.WithReleaseTensileStrength(value));
        }
    }

    /// <summary>The picker behind the concrete chip; cancelling leaves the member's concrete as
    /// it was.</summary>
    public GradePickerViewModel ConcreteGradePicker { get; }

    /// <summary>Names the member's concrete grade, reseeding the untouched starter steel.</summary>
    [ReactiveCommand]
    private void ChooseConcreteGrade(ConcreteGradeOption option)
    {
        var member = Member;
        // A grade equal to the member's is still written when the concrete is not stated, so the
        // placeholder grade can be chosen explicitly.
        if (member is null || (option.Grade == member.Section.Concrete.Grade && !member.Section.ConcreteGradeIsNotStated())) return;
        EditMemberReseedingStarterSteel(
            EditDescriptors.SetPrecastMemberConcrete(member.Name, option.Label),
            current => current.WithConcreteGrade(option.Grade));
    }

    /// <summary>A picked library grade: chosen when the library defines it, else the picker shows
    /// the member's own concrete again, the member untouched.</summary>
    private void PickConcreteGrade(GradeChoice choice)
    {
        if (_grades.Definition(choice.Id) is { } grade)
        {
            ChooseConcreteGrade(new ConcreteGradeOption(grade.Grade, false));
            return;
        }

        // A library id with no definition edits nothing; re-showing the member's grade undoes the
        // picker's selection.
        if (Member is { } member) ShowConcreteGrade(member);
    }

    /// <summary>Shows the member's concrete grade in the picker: none when not stated, else the
    /// grade by name.</summary>
    private void ShowConcreteGrade(PrecastMember member)
    {
        if (member.Section.ConcreteGradeIsNotStated())
        {
            ConcreteGradePicker.ShowSelected(null);
            return;
        }

        ConcreteGradePicker.ShowSelectedByName(member.Section.Concrete.Grade.Name);
    }

    /// <summary>Picks the member's own cement class, or clears it.</summary>
    [ReactiveCommand]
    private void ChooseCementClass(CementClassOption option)
    {
        var member = Member;
        if (member is null || option.CementClass == member.CreepShrinkage.CementClass) return;
        EditMember(option.CementClass is null
                ? EditDescriptors.ClearPrecastMemberCementClass(member.Name)
                : EditDescriptors.SetPrecastMemberCementClass(member.Name, option.Label),
            current => current.WithCementClass(option.CementClass));
    }

    /// <summary>Picks where the creep counting starts at transfer.</summary>
    [ReactiveCommand]
    private void ChooseCreepCountedFrom(CreepCountedFromOption option)
    {
        var member = Member;
        if (member is null || option.CountedFrom == member.Stages.Transfer.CreepCountedFrom) return;
        EditMember(EditDescriptors.SetPrecastMemberCreepCountedFrom(member.Name, option.Label),
            current => current.WithCreepCountedFrom(option.CountedFrom));
    }

    /// <summary>Picks how the strands are released at transfer, reseeding the untouched starter
    /// steel.</summary>
    [ReactiveCommand]
    private void ChooseRelease(StrandReleaseOption option)
    {
        var member = Member;
        if (member is null || option.Release == member.Section.Prestressing.StrandRelease) return;
        EditMemberReseedingStarterSteel(
            EditDescriptors.SetPrecastMemberRelease(member.Name, option.Label),
            current => current.WithStrandRelease(option.Release));
    }

    /// <summary>Names the member's free edges; the default clears the stated edges.</summary>
    [ReactiveCommand]
    private void ChooseFreeEdges(FreeEdgesOption option)
    {
        var member = Member;
        if (member is null || option.FreeEdges == member.FreeEdges) return;
        // The default option clears the stated edges instead of writing the default.
        EditMember(option.FreeEdges == PrecastFreeEdges.NotStated
                ? EditDescriptors.ClearPrecastMemberFreeEdges(member.Name)
                : EditDescriptors.SetPrecastMemberFreeEdges(member.Name, option.Label),
            current => current.WithFreeEdges(option.FreeEdges));
    }

    /// <summary>Picks the class of the fire action.</summary>
    [ReactiveCommand]
    private void ChooseFire(FireOption option)
    {
        var member = Member;
        // Classed fires count as equal when their classes match; other kinds compare with ==.
        if (member is null || SameFireClass(option.Fire, member.Fire)) return;
        EditMember(EditDescriptors.SetPrecastMemberFire(member.Name, option.Label),
            current => current.WithFire(option.Fire));
    }

    /// <summary>Whether the code's own fire action counts for the member: switched on, the class
    /// kept while off comes back; switched off, a classed fire becomes not required.</summary>
    public bool IsFireOn
    {
        get => _isFireOn;
        set
        {
            var member = Member;
            if (member is null || value == _isFireOn) return;
            _ = this.RaiseAndSetIfChanged(ref _isFireOn, value);
            // True only when switched on with no class kept. Switching off always resets it, so
            // the chip falls back to the fire's own label.
            _isFireOnWithoutClass = value && _fireKeptWhileOff is null;
            // The chip is set here because switching on without a kept class writes no edit, and
            // the member's fire stays NotRequired.
            Fire = FireChip(member.Fire);
            // On with a kept class, that class is written back. Off, only a classed fire becomes
            // NotRequired; any other fire kind is left as it is.
            if (value && _fireKeptWhileOff is { } kept)
                EditMember(EditDescriptors.SetPrecastMemberFire(member.Name,
                        PrecastElementCopy.FireLabel(kept)),
                    current => current.WithFire(kept));
            else if (!value && member.Fire is PrecastFire.Classed)
            {
                // Typed as the base PrecastFire so the label and WithFire take it as a fire rather
                // than the derived type.
                PrecastFire off = new PrecastFire.NotRequired();
                EditMember(EditDescriptors.SetPrecastMemberFire(member.Name,
                        PrecastElementCopy.FireLabel(off)),
                    current => current.WithFire(off));
            }
        }
    }

    /// <summary>States the member's fire action on its chips: whether the code's own counts
    /// (remembering a class for switching back on), the fire chip and the class options.</summary>
    private void ShowFire(PrecastMember member)
    {
        IsFireCode = member.Fire is PrecastFire.Classed;
        // The class is remembered and never cleared here, so switching off and on again brings
        // back the last class shown.
        if (member.Fire is PrecastFire.Classed kept)
        {
            _fireKeptWhileOff = kept;
            _isFireOnWithoutClass = false;
        }

        Fire = FireChip(member.Fire);
        // The field is set directly so that showing the member does not run the IsFireOn setter
        // and its edits.
        _ = this.RaiseAndSetIfChanged(ref _isFireOn, IsFireCode || _isFireOnWithoutClass);
        // The options mark the kept class, which still applies while the fire action is off.
        FireClassOptions = OfferedFires
            .Select(offered => new FireOption(offered, SameFireClass(offered, _fireKeptWhileOff)))
            .ToImmutableArray();
    }

    /// <summary>The fire chip: "class not stated" when the fire action is switched on without a
    /// class, else the fire's own label. Not translated.</summary>
    private string FireChip(PrecastFire fire) =>
        fire is PrecastFire.NotRequired && _isFireOnWithoutClass
            ? "class not stated"
            : PrecastElementCopy.FireLabel(fire);

    /// <summary>Whether two fires have the same class; fires that are not both classed compare
    /// as they are.</summary>
    private static bool SameFireClass(PrecastFire one, PrecastFire other) =>
        one is PrecastFire.Classed oneClass && other is PrecastFire.Classed otherClass
            ? oneClass.Class == otherClass.Class
            : one == other;

    /// <summary>Picks the member's exposure class, reseeding the untouched starter steel.</summary>
    [ReactiveCommand]
    private void ChooseExposureClass(ExposureClassOption option)
    {
        var member = Member;
        if (member is null || option.Class == member.Exposure.Class) return;
        EditMemberReseedingStarterSteel(
            EditDescriptors.SetPrecastMemberExposureClass(member.Name, option.Label),
            current => current.WithExposureClass(option.Class));
    }

    /// <summary>The maximum crack width, in millimetres, null when taken from the annex; a
    /// figure that is not finite and positive falls back to the member's own.</summary>
    public double? MaxCrackWidthValue
    {
        get => _maxCrackWidthValue;
        set
        {
            if (value == _maxCrackWidthValue) return;
            var member = Member;
            if (member is null) return;
            _ = this.RaiseAndSetIfChanged(ref _maxCrackWidthValue, value);
            // A blank means the annex value. Zero, negative or non-finite figures bring back the
            // member's stated width, or a blank when it takes the annex value.
            if (value is { } typed && (!double.IsFinite(typed) || typed <= 0))
            {
                _ = this.RaiseAndSetIfChanged(ref _maxCrackWidthValue, StatedWidthOf(member));
                return;
            }

            PrecastMaxCrackWidth chosen = value is { } stated
                ? new PrecastMaxCrackWidth.Stated(stated) : new PrecastMaxCrackWidth.FromTheAnnex();
            // No edit when the chosen width matches the member's own.
            if (chosen == member.Exposure.MaxCrackWidth) return;
            EditMember(chosen is PrecastMaxCrackWidth.Stated statedWidth
                    ? EditDescriptors.SetPrecastMemberMaxCrackWidth(
                        member.Name, PrecastElementCopy.CrackWidthInMm(statedWidth.Width_mm))
                    : EditDescriptors.ClearPrecastMemberMaxCrackWidth(member.Name),
                current => current.WithMaxCrackWidth(chosen));
        }
    }

    /// <summary>The member's stated maximum crack width, null when taken from the annex.</summary>
    private static double? StatedWidthOf(PrecastMember member) =>
        member.Exposure.MaxCrackWidth is PrecastMaxCrackWidth.Stated stated
            ? stated.Width_mm
            : null;

    /// <summary>Switches the transfer basis between a stated strength and the age at transfer,
    /// keeping the age; the stated strength comes from the shadowed figure. Does nothing when
    /// only a stated strength can apply.</summary>
    [ReactiveCommand]
    private void ChooseTransferBasis(TransferBasisOption option)
    {
        var member = Member;
        // `is` binds tighter than `==`, so this compares IsStated with whether the basis is
        // already ByStrength; picking the basis already in force makes no edit.
        if (member is null || OnlyAStatedStrengthRunsOn(member)
            || option.IsStated == member.Stages.Transfer.Basis is TransferBasis.ByStrength) return;
        // the at-transfer value, stated or priced, carried to the strength basis it switches on
        double strength = _statedStrengthShadow_MPa;
        EditMemberReseedingStarterSteel(
            EditDescriptors.SetPrecastMemberTransferBasis(member.Name),
            current =>
            {
                // The age comes from the member the store hands over, not from Member, so both
                // bases keep the age the project holds at that moment.
                double age = current.Stages.Transfer.Basis.AgeAtTransfer_days;
                return current.WithTransferBasis(option.IsStated
                    ? new TransferBasis.ByStrength(strength, age)
                    : new TransferBasis.ByAge(age));
            });
    }

    /// <summary>Edits the member in the project store: the member found by id, mapped.</summary>
    private void EditMember(EditDescriptor descriptor, Func<PrecastMember, PrecastMember> edit) =>
        _store.Edit(descriptor, project => project.Find(MemberId) is { } current
            ? project.With(edit(current))
            : project);

    /// <summary>As EditMember, but the member's untouched starter-steel rows seed afresh against
    /// the project's basis.</summary>
    private void EditMemberReseedingStarterSteel(
        EditDescriptor descriptor, Func<PrecastMember, PrecastMember> edit) =>
        _store.Edit(descriptor, project => project.Find(MemberId) is { } current
            ? project.With(current.ReseedUntouchedStarterSteel(edit(current), project.Basis))
            : project);

    /// <summary>The strength at transfer, in MPa: the stated one on a strength basis, else the
    /// shadowed figure, or null when the strength at transfer is not stated.</summary>
    private double? StatedStrengthOf(PrecastMember member) =>
        member.Stages.Transfer.Basis is TransferBasis.ByStrength stated
            ? stated.CharacteristicStrength_MPa
            : StrengthAtTransferNotStatedOn(member) ? null : _statedStrengthShadow_MPa;

    /// <summary>Whether the basis cannot be switched: the strength at transfer is not stated, or
    /// the strength does not follow from the age at transfer.</summary>
    private static bool OnlyAStatedStrengthRunsOn(PrecastMember member) =>
        StrengthAtTransferNotStatedOn(member)
        || !ConcreteAtAge.StrengthFollowsFromTheAge(member.Stages.Transfer.Basis.AgeAtTransfer_days);

    /// <summary>Whether the prestress premises give the strength at transfer as not stated.</summary>
    private static bool StrengthAtTransferNotStatedOn(PrecastMember member) =>
        PrestressPremises.For(member.Section.Prestressing).StrengthAtTransferOrigin
            is StrengthAtTransferOrigin.NotStated;
}
