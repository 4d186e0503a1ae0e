using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The precast instance's tab body, and the ops a window states through it.
/// </summary>
public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    public StageGridViewModel Grid { get; }

    public EnvelopeStrip Envelope =>
        Reading is { } reading && Member is { } member ? EnvelopeStrip.Of(member, reading) : EnvelopeStrip.Empty;

    public double LengthMaximum => double.MaxValue;
    public string? RaisedCompressionCondition =>
        "The compressive stress at transfer is capped at 0.6·$f_{ck}$(t). A pretensioned element may use 0.7·$f_{ck}$(t) where tests or experience show that longitudinal cracking is prevented.";

    // The age at transfer, typed in days. The basis it states is tried first, and a refused basis is reported at the box.
    public double? TransferAgeValue
    {
        get => _transferAgeValue;
        set
        {
            // Typing the value already held, or typing with no member loaded, does nothing at all.
            if (value == _transferAgeValue || Member is not { } current) return;

            // The typed value is raised first so that the snap-back below is a real change;
            // restoring the same field without it would raise nothing and the box would keep the
            // refused text.
            this.RaiseAndSetIfChanged(ref _transferAgeValue, value);
            var basis = current.Stages.Transfer.Basis;
            // An earlier refusal is cleared before the new age is tried, so no stale message stays
            // at the box.
            TransferAgeRefusal = null;

            // A blank, zero, negative or unchanged age commits nothing and puts the member's age
            // back in the box.
            if (value is not { } age || age <= 0 || age == basis.AgeAtTransfer_days)
            {
                this.RaiseAndSetIfChanged(ref _transferAgeValue, basis.AgeAtTransfer_days);
                return;
            }

            // This only tests whether the basis is accepted on the member as read; its result is
            // not kept, and the edit itself is built below.
            try { current.WithTransferBasis(basis with { AgeAtTransfer_days = age }); }
            catch (ArgumentException reason)
            {
                // A basis that disagrees with itself is refused rather than repaired.
                TransferAgeRefusal = SectionPrecastMemberRunner.WithoutParameterName(reason);
                this.RaiseAndSetIfChanged(ref _transferAgeValue, basis.AgeAtTransfer_days);
                return;
            }

            EditMemberReseedingStarterSteel(
                EditDescriptors.SetPrecastMemberTransferBasis(current.Name),
                // Recomputed HERE, at apply, against the member the edit applies to and not the one this control last read: the
                // apply runs against the WORKING member, and current may lag what was applied before it.
                member => member.WithTransferBasis(member.Stages.Transfer.Basis with { AgeAtTransfer_days = age }));
        }
    }

    // The strength at transfer: taken when the basis states a strength, or when it states none.
    public double? TransferStrengthValue
    {
        get => _transferStrengthValue;
        set
        {
            if (value == _transferStrengthValue || Member is not { } current) return;

            this.RaiseAndSetIfChanged(ref _transferStrengthValue, value);
            var days = current.Stages.Transfer.Basis;

            // && binds tighter than ||. A strength is committed only when the basis is by strength
            // or states no strength, and the typed value lies in (0, 90] and differs from the
            // stated one; otherwise the stated strength is shown again.
            if (days is not TransferBasis.ByStrength
                && !StrengthAtTransferNotStatedOn(current)
                || (value is not { } typed || typed is <= 0 or > 90 || days is TransferBasis.ByStrength stated && typed == stated.CharacteristicStrength_MPa))
            {
                this.RaiseAndSetIfChanged(ref _transferStrengthValue, StatedStrengthOf(current));
                return;
            }

            EditMemberReseedingStarterSteel(
                EditDescriptors.SetPrecastMemberTransferBasis(current.Name),
                member => member.WithTransferBasis(new TransferBasis.ByStrength(typed, member.Stages.Transfer.Basis.AgeAtTransfer_days)));
        }
    }

    public bool AllowsTransferCompressionIncrease
    {
        get => _allowsTransferCompressionIncrease;
        set
        {
            if (value == _allowsTransferCompressionIncrease || Member is not { } current) return;

            this.RaiseAndSetIfChanged(ref _allowsTransferCompressionIncrease, value);
            // The box is already in step with the member, so there is no edit.
            if (current.Stages.Transfer.AllowPretensionedTransferCompressionIncrease == value) return;

            EditMember(EditDescriptors.SetPrecastMemberTransferCompressionIncrease(current.Name, value),
                member => member.WithTransferCompressionIncrease(value));
        }
    }

    public double? InitialStressValue
    {
        get => _initialStressValue;
        set
        {
            if (value == _initialStressValue || Member is not { } current) return;

            this.RaiseAndSetIfChanged(ref _initialStressValue, value);
            // What is asked for is measured against what this member shows in its own mode: a blank commits nothing, and
            // restating the shown number restates nothing.
            var shown = ShownInitialStress(current);

            // A member with no strands takes no typed stress, and the box shows its stated value
            // again.
            if (value is not { } typed || !double.IsFinite(typed) || typed <= 0 || current.Section.Prestressing.Layout.IsEmpty)
            {
                this.RaiseAndSetIfChanged(ref _initialStressValue, shown);
                return;
            }

            // A restatement is no edit. This test comes after the snap-back above, because the box
            // already holds the typed value.
            if (typed == shown) return;

            // The mode sets the unit. Per strand it is a force in kN; per area it is a stress in
            // MPa.
            if (_initialStressPerStrand)
                EditMemberReseedingStarterSteel(EditDescriptors.SetPrecastMemberInitialStress(current.Name,
                        $"{typed.ToString("0.##", CultureInfo.InvariantCulture)} kN per strand"),
                    member => member.WithInitialStressPerStrand(typed));
            else
                EditMemberReseedingStarterSteel(EditDescriptors.SetPrecastMemberInitialStress(current.Name, PrecastElementCopy.InitialStressInMpa(typed)),
                    member => member.WithInitialStress(typed));
        }
    }

    /// <summary>
    /// The other drawings' declared stress, restated on this member; nothing happens when no such stress is offered.
    /// </summary>
    [ReactiveCommand]
    private void TakeInitialStressFromOtherDrawings()
    {
        if (Member is not { } current || ZalroNo.Section.Core.State.PrestressPremises.For(current.Section.Prestressing).InitialStressOffer is not { } offered) return;

        EditMemberReseedingStarterSteel(EditDescriptors.SetPrecastMemberInitialStress(current.Name,
                PrecastElementCopy.InitialStressInMpa(offered.Stress.Evaluate())),
            member => member.WithInitialStressFromOtherDrawings());
    }

    public bool InitialStressPerStrand
    {
        get => _initialStressPerStrand;
        set
        {
            // Switching the mode makes no edit. The field is set directly so that the stress
            // setter, which would commit, is bypassed while the box re-reads the member in the new
            // unit.
            this.RaiseAndSetIfChanged(ref _initialStressPerStrand, value);
            InitialStressHint = value ? null : "1000-1100";
            if (Member is { } member)
                this.RaiseAndSetIfChanged(ref _initialStressValue, ShownInitialStress(member));
        }
    }

    private static bool InitialStressNotStatedOn(PrecastMember member)
        => PrestressPremises.For(member.Section.Prestressing).InitialStressOrigin is InitialStressOrigin.NotStated;

    // The control reads what the premise states for this member in its current mode; blank where nothing is stated.
    private double? ShownInitialStress(PrecastMember member)
    {
        if (InitialStressNotStatedOn(member))
            return null;

        var layout = member.Section.Prestressing.Layout;
        if (!layout.IsEmpty)
        {
            // Blank where the strands differ. The per-strand mode shows the typed force, or the uniform stress over the
            // uniform strand area; the per-area mode shows the stress itself.
            var distinct = layout.InitialStresses_MPa.Distinct().ToList();
            // Only one stress shared by every strand can be shown as one number.
            if (distinct is not [var single]) return null;
            if (_initialStressPerStrand)
            {
                if (PrestressPremises.For(member.Section.Prestressing).InitialStressOrigin is InitialStressOrigin.TypedPerStrand typed)
                    return typed.Force_kN;
                // MPa × mm² gives N, and dividing by 1000 gives kN. For example, 1395 MPa over 150
                // mm² shows 1395 × 150 / 1000 = 209.25 kN. With no uniform strand area the box
                // stays blank.
                return InitialStressFromForce.UniformAreaPerStrand_mm2(layout) is { } perStrandArea
                    ? single * perStrandArea / 1000 : null;
            }

            return single;
        }

        // No strands: a typed premise shows its default stress, in the per-area mode only.
        return PrestressPremises.InitialStressIsTyped(member.Section.Prestressing) && !_initialStressPerStrand
            ? member.Section.Prestressing.DefaultInitialStress_MPa : null;
    }

    public bool IsProducersOwnPattern
    {
        get => _isProducersOwnPattern;
        set
        {
            this.RaiseAndSetIfChanged(ref _isProducersOwnPattern, value);
            StateProducersOwnPattern();
        }
    }

    public string? ProducerName
    {
        get => _producerName;
        set
        {
            // A null name is stored as empty, so the box never holds null.
            this.RaiseAndSetIfChanged(ref _producerName, value ?? "");
            StateProducersOwnPattern();
        }
    }

    // One fact, two controls: the checked box with a producer's name states it; anything else states nothing.
    private void StateProducersOwnPattern()
    {
        if (Member is not { } current) return;

        // A blank or whitespace name states nothing, even with the box checked.
        ProducersOwnPattern statement = IsProducersOwnPattern && !string.IsNullOrWhiteSpace(ProducerName)
            ? new ProducersOwnPattern.Stated { Producer = ProducerName! }
            : new ProducersOwnPattern.NotStated();

        // Restating what the member already states is no edit.
        if (Equals(statement, current.Section.Prestressing.ProducersOwn)) return;

        EditMember(statement is ProducersOwnPattern.Stated set
                ? EditDescriptors.SetPrecastMemberProducersOwnPattern(current.Name, set.Producer)
                : EditDescriptors.ClearPrecastMemberProducersOwnPattern(current.Name),
            member => member.WithProducersOwnPattern(statement));
    }

    private void ShowProducersOwnPattern(PrecastMember member)
    {
        var prestressing = member.Section.Prestressing;

        // Offered only for a pretensioned, non-empty layout whose pattern is not the published one, on a kind that takes it.
        OffersProducersOwnPattern = prestressing is
        {
            System: TendonSystem.PreTensioned,
            Layout: { IsEmpty: false },
        } && prestressing.StrandPattern is not StrandPatternOrigin.Published && member.Section.Kind.TakesProducersOwnPattern;

        switch (prestressing.ProducersOwn)
        {
            case ProducersOwnPattern.Stated stated:
                // The fields are set directly, not through the properties, so showing the member
                // never calls StateProducersOwnPattern and never records an edit of its own.
                this.RaiseAndSetIfChanged(ref _isProducersOwnPattern, true);
                this.RaiseAndSetIfChanged(ref _producerName, stated.Producer);
                break;
            case ProducersOwnPattern.NotStated:
                // A name left in the box stays; only a checked box is cleared.
                if (!string.IsNullOrWhiteSpace(_producerName) && _isProducersOwnPattern)
                    this.RaiseAndSetIfChanged(ref _isProducersOwnPattern, false);
                break;
        }
    }

    /// <summary>
    /// The heat-curing temperature rise; blank clears it. A value that is not finite and positive is refused, and the
    /// member's own rise is shown again.
    /// </summary>
    public double? HeatCuringRiseValue
    {
        get => _heatCuringRiseValue;
        set
        {
            if (value == _heatCuringRiseValue || Member is not { } current) return;

            this.RaiseAndSetIfChanged(ref _heatCuringRiseValue, value);
            // A blank passes this test and goes on to clear the rise.
            if (value is { } celsius && (!double.IsFinite(celsius) || celsius <= 0))
            {
                this.RaiseAndSetIfChanged(ref _heatCuringRiseValue, current.HeatCuringRise_K);
                return;
            }

            // This also covers a blank on a member with no rise, where null equals null and
            // nothing is cleared.
            if (value == current.HeatCuringRise_K) return;

            var edit = value is { } received
                ? EditDescriptors.SetPrecastMemberHeatCuring(current.Name, PrecastElementCopy.HeatCuringInKelvin(received))
                : EditDescriptors.ClearPrecastMemberHeatCuring(current.Name);

            EditMember(edit, member => member.WithHeatCuring(value is { } received
                ? received
                : null));
        }
    }

    public bool ChecksSpallingAtRelease
    {
        get => _checksSpallingAtRelease;
        set
        {
            if (value == _checksSpallingAtRelease || Member is not { } current) return;

            this.RaiseAndSetIfChanged(ref _checksSpallingAtRelease, value);
            if (value == current.ChecksSpallingAtRelease) return;

            EditMember(EditDescriptors.SetPrecastMemberSpallingAtRelease(current.Name, value), member => member.WithSpallingAtRelease(value));
        }
    }

    public void PickOnStrip(double x_m) => Drawing.PickSectionAt(x_m);

    // Picking a stage drops a member-level row pick, unless the stage is the member-level one.
    private void PickStage(Stage stage)
    {
        // Only a member-level row pick is dropped, and it stays when the member-level stage itself
        // is picked.
        if (Table.Picked is { Place: GoverningPlace.OncePerMember } && stage != GoverningTable.OncePerMemberStage) Table.ClearPick();

        // A section the engineer placed stays; otherwise the drawing follows the stage's governing section.
        if (!PlacedByTheEngineer && Reading is { Sections: not [] } whole)
            FollowTheGoverning(whole, stage);
    }

    /// <summary>
    /// A picked section counts as the engineer's when the app never placed one, or when it lies
    /// more than 1e-9 m from where the app placed it.
    /// </summary>
    private bool PlacedByTheEngineer => Drawing.PickedSection is { } picked
        && (_appPlacedX is not { } app || Math.Abs(picked.X_m - app) > 1e-9);

    /// <summary>
    /// The engineer's view is kept when a reading arrives while the engineer has picked a stage or
    /// placed a section.
    /// </summary>
    private bool KeepsTheEngineersView(MemberReading? reading) =>
        reading is not null && (_choseStage || PlacedByTheEngineer);

    private void FollowTheGoverning(MemberReading reading, Stage stage)
    {
        if (SectionCells.GoverningX(reading, stage) is not { } x) return;

        Drawing.PickSectionAt(x);
        // The app-placed position is remembered so that a later stage pick can tell this pick from
        // one the engineer made.
        _appPlacedX = Drawing.PickedSection?.X_m;
    }

    // A member STATE in one click: pick its stage, locate its section there, and REVEAL the lens demand on the drawing.
    private void PickRow(GoverningRowViewModel row)
    {
        // A passing member-level check has no section to show: the click is inert.
        if (row is { Place: GoverningPlace.OncePerMember, Fails: false }) return;

        // A member-level row keeps the picked section, or else takes the member-level stage's governing one.
        var (stage, x) = row.Place switch
        {
            GoverningPlace.AtSection at => (at.Stage, at.X_m),
            GoverningPlace.OncePerMember => (GoverningTable.OncePerMemberStage, Drawing.PickedSection?.X_m
                ?? (Reading is { Sections: not [] } reading ? SectionCells.GoverningX(reading, GoverningTable.OncePerMemberStage) : null)),
        };

        // _placing is true only while the grid draws the row's stage, and it is reset before any
        // section is picked.
        _placing = true; Grid.Draw(stage); _placing = false;
        // With no section to locate, the stage is drawn and the drawing is left as it was.
        if (x is not { } sectionX) return;
        Drawing.PickSectionAt(sectionX);
        if (GoverningDemand.Of(row.Check, sectionX) is { } demand) Drawing.Reveal(demand);
    }

    public bool Escape()
    {
        // Popovers take the first Escape, then the drawing's own, then the pick itself.
        if (Grid.ClosePopover() || Panel.ClosePopover() || Drawing.Escape()) return true;
        // Returning false when nothing was picked tells the caller that this tab did not consume
        // the Escape.
        if (Drawing.PickedIndex is null) return false;
        Drawing.ClearPick();
        return true;
    }

    // -----------------------------------------------------------------
    // Steppers over the drawn sections and stages.
    // -----------------------------------------------------------------

    [ReactiveCommand] private void NextSection() => Drawing.StepSection(+1);
    [ReactiveCommand] private void PreviousSection() => Drawing.StepSection(-1);

    [ReactiveCommand] private void NextStage() => Grid.StepStage(+1);
    [ReactiveCommand] private void PreviousStage() => Grid.StepStage(-1);

    // The panel for the picked section, drawn from the member result at that section; hidden when there is none.
    private void ShowPanel()
    {
        // Sections are matched within 1e-9 m. A pick with no matching result section hides the
        // panel.
        if (Drawing.PickedSection is not { } selected || Member is not { } instance || _result?.Member.Sections.FirstOrDefault(section =>
                Math.Abs(section.X_m - selected.X_m) <= 1e-9) is not { } drawn) { Panel.Hide(); return; }
        var drawing = _result!.Drawings.At(drawn.X_m);
        var strandPattern = instance.Section.Prestressing;
        // The strand diagram text is built only when fewer strands are drawn at this section than
        // the pattern holds.
        var diagram = drawing.Strands.Length < strandPattern.StrandCount ? PrecastElementCopy.StrandsAtSectionParts(strandPattern, drawing.Strands.Length) : ImmutableArray<TextPart>.Empty;
        var profile = new TextPart(Profile!, PrecastElementCopy.IsDesignation(instance.Section.Geometry));
        Panel.Show(selected, drawn, Grid.DrawnStage,
            new SectionLook(
                drawing, SectionPanelCopy.Caption(profile, StrandsParts, instance.Section.Reinforcement), diagram,
                EC2PrestressingSteel.GradeByName(strandPattern.StrandGrade).Fpk_MPa, instance.Stages, _result!.Values,
                instance.Topping is { } topping && Grid.DrawnStage >= Stage.FinalShort ? topping.ToSectionState() : null,
                drawing.Bars, Basis is { } basis ? SectionPreviewOf.Stirrups(instance.StirrupsAt(drawn.X_m), instance.Profile(basis)) : null,
                SectionPanelCopy.IdentityFacts(profile, StrandsParts, instance.Section.Reinforcement)),
            Reading?.OncePerMember ?? []);
    }

    // The camber's card: the camber stage's grid, its deflection revealed on the drawing.
    [ReactiveCommand] private void ShowCamber()
    {
        Grid.Draw(NamedAges.Stage(NamedAge.Final));
        Drawing.RevealDeflection();
    }

    // The design's own answer: pick the lead governing row.
    [ReactiveCommand] private void ShowGoverning()
    {
        // With no lead row, nothing is picked.
        if (Table.Lead is { } lead) Table.Pick(lead);
    }
}
