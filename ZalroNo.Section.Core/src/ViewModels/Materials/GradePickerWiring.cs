using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using ReactiveUI;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Extensions;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// Wires a catalogued-grade picker to the application state that owns its selection and its library:
/// a picker selection <b>selects</b> the catalogued grade it names through a supplied definition mapping; grades
/// the user has custom-typed, not yet sanctioned by the firm, aren't mapped through the definition list and are
/// <b>folded into</b> it instead: a new grade lands as a uniquely-named definition the firm's library doesn't
/// yet hold, a rename of one already there lands as itself with the new name (so a duplicate reads add, while an
/// edit is never a duplicate of itself), and a re-entered grade reads back as itself; and an edit that changes
/// nothing opens no definition and so reaches nothing, while a grade named like a kept one still does, as the
/// definitions aren't keyed by name. <b>Editing</b> a grade chip and <b>duplicating</b> one each open the chosen
/// definition in the project-editor window for an edit and for a new grade to add (a duplicate, a grade unlike
/// any the firm has, or any grade when the material's library makes no grade its own); <b>deleting</b> one
/// removes it from the library carry, after the owning area's confirmation. The project-editor window's
/// <b>Saved</b> brings a grade into the picker's roster: it is <b>remembered</b> against its name and <b>selected
/// directly</b> -- it is unlike any catalogued grade, so contributes none of those to those of the other materials
/// in common use (a catalogued definition whose grade the saved one carries records a custom grade over itself,
/// which counts as its own grade, so isn't folded into the roster again). The picker therefore shows, fixed
/// throughout the area's work, the grades of any already in use over <b>a map's margins</b> and <b>the grades the
/// firm's library carries</b>.
/// <para>
/// The picker adds <b>no</b> grade of its own: naming a grade unlike any the firm's library carries opens the
/// window for a new definition to add, whose grade the picker takes up on the window's Saved, reaching the
/// picker by the same path as any grade a project's design uses (through <paramref name="ProjectGrade"/>) rather
/// than by a local entry of it, so the one picker presents an adopted new grade, an imported one and those
/// unlike any it has. The same holds <b>editing</b> a grade chip and <b>deleting</b> one (per-area --
/// a material's dedicated editor window and its confirmation), and <b>duplicating</b> one (no grade's own editor
/// having shipped, the project-editor window, <b>scoped</b> to the choice -- which its chip shares to set out, a
/// rebar size the one grade's sizes, a profile the one profile -- and defaulting its grade the generic factory's
/// placeholder rather than copying the duplicated grade as the carried custom grade the edit case pre-states), a
/// saved edit taking the chip's place and a saved duplicate / new grade added alongside -- with the definition
/// subscriptions torn down with <paramref name="subscriptions"/>.
/// </para>
/// <para>
/// Whether the material's entry <b>quick-accesses the grades in the firm's project to hand but the grades in
/// use</b> rather than listing them all rides <paramref name="OffersQuickAccess"/> -- on for every material but
/// Steel, whose entries fold their steel grades in under the metal/alloy line in <c>SteelGradePicker</c>'s bespoke
/// column, a second disclosure no other material needs. The picker reads it when it is <em>built</em>; the window
/// flips the live picker to the other control on a folding change (both controls subscribe to it in turn).
/// </para>
/// </summary>
internal sealed record GradePickerWiring<TDefinition, TGrade> where TDefinition : class where TGrade : class
{
    /// <summary>A material's project count of grades in use, derived from a project's designs, as a stream.</summary>
    /// <param name="Catalog">The project's catalogue view -- the firm's library carrying the material, the grades
    /// its designs declare in use, and the withdrawals for unreadable items.</param>
    /// <param name="MaterialName">The material named in a saving failure's message.</param>
    /// <param name="ProjectGrade">The project's grade for this material: who it is and any withdrawn note of who it
    /// was -- the newest value stated ahead of the picker's own entries, whose dispatches it follows.</param>
    /// <param name="GradeOf">The grade a definition codifies.</param>
    /// <param name="NameOf">A grade's stored name.</param>
    /// <param name="Refusals">Failures to save what the window's Save and Duplicate actions would record, in the order
    /// they occur (<see cref="State.ProjectDispatcher.RefusedEdits"/>).</param>
    /// <param name="MainScheduler">Where a failure refers its grade back into the project, on the view's thread.</param>
    /// <param name="Definition">A definition the selected chip stands for (a chip <em>is</em> its definition).</param>
    /// <param name="ChoiceFor">The chip a definition stands for, once the firm holds one.</param>
    /// <param name="Pick">The preferences-writing dispatch naming the material's definition.</param>
    /// <param name="Saved">The definition edits of the area's project-editor window that saved, in order, so a new grade lands in the picker.</param>
    /// <param name="RememberDefinition">Keeps a definition the firm doesn't yet hold in the catalogue carry for its
    /// mappings, so a grade picked before that round-trip saves reaches a project's design -- its chip carries the
    /// definition, so it applies through <see cref="Definition"/>. `null` holds none back. The chip's name is the
    /// grade the firm saves: a custom-typed grade is filed in the library under it, so a later project reads the
    /// same grade, not a near-miss of it.</param>
    /// <param name="SelectDirectly">Selects the definition a <see cref="Saved"/> entry by the material stated,
    /// projected directly rather than through <see cref="ChoiceFor"/> -- it is unlike any catalogued grade, so the
    /// picker holds none that equals it, while a catalogued definition whose grade it carries can record a custom
    /// grade over itself, counted as that definition's own grade.</param>
    /// <param name="StartNewGrade">Opens the area's project-editor window for a new grade to add (its Save commits a
    /// library entry the catalogue holds no grade of).</param>
    /// <param name="StartEditGrade">Opens the area's project-editor window for an edit.</param>
    /// <param name="StartDuplicateGrade">Opens the project-editor window scoped to the material's entry under edit --
    /// the only editor being shared under a duplicate's own title, the placeholder for a grade not defined.</param>
    /// <param name="RemoveGrade">Removes the definition a grade stands for from the firm's library carry (the
    /// preferences write the removal converges on).</param>
    /// <param name="DefineRecognisedDesignation">Defines a recognised designation the project's checked carry
    /// doesn't yet hold, as an editable recognition (`null` for a material with no such designations).</param>
    /// <param name="OffersQuickAccess">Whether the material's entry quick-accesses the grades in the firm's project
    /// to hand but the grades in use rather than listing them all: on for every material but Steel, whose
    /// <c>SteelGradePickerViewModel</c> folds its steel grades in under the metal/alloy line in its bespoke column --
    /// a second disclosure no other material needs.</param>
    public required IGradeCatalog Catalog { get; init; }
    public required string MaterialName { get; init; }
    /// <summary>
    /// This is subscribed once for the opening value, again behind Skip(1) and again in
    /// WithLatestFrom. Each subscription must replay the current grade synchronously. Otherwise
    /// Skip(1) would drop the first real change, and WithLatestFrom would have no latest value to
    /// pair.
    /// </summary>
    public required IObservable<TGrade> ProjectGrade { get; init; }
    /// <summary>
    /// The result is compared with the project grade to decide whether the current chip already
    /// stands for it.
    /// </summary>
    public required Func<TDefinition, TGrade> GradeOf { get; init; }
    /// <summary>
    /// The project grade is matched to a chip by this name only, both at opening and on each
    /// change.
    /// </summary>
    public required Func<TGrade, string> NameOf { get; init; }
    /// <summary>
    /// Each refusal triggers a re-show of the latest project grade even when that grade did not
    /// change. This is how a chip moved by a refused save is pulled back.
    /// </summary>
    public required IObservable<RefusedEdit> Refusals { get; init; }
    /// <summary>
    /// Both project-grade changes and refusals are observed here before the picker is touched. The
    /// merge may arrive from other threads.
    /// </summary>
    public required IScheduler MainScheduler { get; init; }
    /// <summary>
    /// A null result is tolerated. The skip check falls through to re-showing by name, and library
    /// actions throw from Resolve.
    /// </summary>
    public required Func<GradeChoice, TDefinition> Definition { get; init; }
    /// <summary>
    /// A null result sends a Saved definition to SelectDirectly instead of through the picker's
    /// command.
    /// </summary>
    public required Func<TDefinition, GradeChoice> ChoiceFor { get; init; }
    /// <summary>
    /// This runs for every GradeSelected event, including selections made through
    /// SelectGradeCommand after a save. The opening value and re-shows of the project grade go
    /// through ShowSelectedByName instead.
    /// </summary>
    public required Action<GradeChoice> Pick { get; init; }
    public required IObservable<TDefinition> Saved { get; init; }
    public required Action<TDefinition> RememberDefinition { get; init; }
    public required Action<TDefinition> SelectDirectly { get; init; }
    public required Action StartNewGrade { get; init; }
    public required Action<TDefinition> StartEditGrade { get; init; }
    public required Action<TDefinition> StartDuplicateGrade { get; init; }
    public required Action<TDefinition> RemoveGrade { get; init; }
    /// <summary>
    /// When this is null, the picker's DefineRecognisedDesignationCommand is left without a
    /// subscriber.
    /// </summary>
    public required Action<RecognisedDesignation>? DefineRecognisedDesignation { get; init; }
    public required bool OffersQuickAccess { get; init; }

    /// <summary>
    /// Builds the picker -- one per scope for libraries (each its material's), the area's alone for grade pickers --
    /// with the wiring above's disposables added to <paramref name="subscriptions"/>, pre-shown to the project's
    /// grade for the material, which it takes on its own when a project is opened or switched and follows for as
    /// long as each holds.
    /// </summary>
    public GradePickerViewModel Build(CompositeDisposable subscriptions)
    {
        // The check runs before the picker is built, so a null argument leaves nothing undisposed.
        ArgumentNullException.ThrowIfNull(subscriptions);

        // Library actions are always offered, so every chip the picker shows must resolve through
        // Definition. Otherwise the edit, duplicate and remove handlers throw from Resolve.
        var picker = new GradePickerViewModel(Catalog)
        {
            OffersLibraryActions = true,
            OffersQuickAccess = OffersQuickAccess
        };

        // The picker is released with the same subscriptions that carry its wiring.
        subscriptions.Add(picker);

        // Opened on the project's grade for this material, shown once against the catalogue at open, ahead of the
        // subscription -- so the picker's SelectedGrade holds it, dispatching no preference write, through the first
        // SelectedGrade observed (the view maps it onto its chip): no transient empty chip nor a "not defined" first.
        // The first is what the project's grade state states, folded Replayed over this hot source -- the instance
        // awaits synchronously and re-emits across the opening dispatcher -- so the subscription's return delivers it.
        var projectGrade = ProjectGrade.DistinctUntilChanged();
        TGrade? opening = default;
        // Only a synchronous emission during Subscribe is caught, because the subscription is
        // disposed on the next call. A source that emits later leaves opening at default, and the
        // throw below fires. Each subscription to projectGrade also gets its own
        // DistinctUntilChanged state, so this read does not shape what the later chains see.
        projectGrade.Take(1).Subscribe(grade => opening = grade).Dispose();
        // An empty or null first value fails the build here, before any chain below is attached or
        // the GradeSelected handler is hooked. The picker added to subscriptions is still released
        // with them.
        picker.ShowSelectedByName(NameOf(opening ?? throw new InvalidOperationException(
            $"The {MaterialName} picker's project grade stated no grade on subscription, so the picker would open on none.")));

        // Thereafter the project's grade follows the picker's own selection for as long as it holds -- picked,
        // saved (the window's Save / Duplicate) or carried by a project switching in. A grade unlike any catalogued
        // one opens no chip, so no change to it is stated and nothing is shown for it.
        // ShowSelectedByName presents a match and clears selection on a none, writing no preference, where the
        // picker's SelectGradeCommand is unfit (the writer would step back an edit to revert an adoption) and its
        // ProjectGrade property marks the assignment not user-made (suppressing an edit's auto-select of its saved
        // definition). The projection isn't repeated where the chip already stands for the grade, nor against an
        // edit the library discards -- which makes no definition, so reaches the carry no chip.
        //
        // A refused save answers no definition, so reaches neither this chain nor the Saved one below, and a chip's
        // safeguard re-fetches the catalogue view afterwards -- which probes the grade still in the project, since
        // the one state of the grade shows no concurrent edit holds it, leaving the chip showing the grade the
        // project holds. The material's selection stays untouched, so one carrier and its successors match that
        // definition -- preferred unworked and customized alike -- an edit still pending until its original completes.
        //
        // The view isn't re-projected over that answer: a refused catalogue view prescribes a change transiently
        // during its probe -- a grade the firm corrected since, restored when the probe finds the firm holds no
        // definition by it -- and a refused grade is the project's to name.
        var changes = projectGrade.Skip(1).Select(_ => Unit.Default);

        // The refusals, not the answered saves -- carried in the failure's State.Grade, so any install, including a
        // concurrent replacement, re-projects. A refusal states nothing itself (the removal the definition's own
        // delivery would drive), and the delivery is random (adopted per configuration), so not reacting re-projects
        // against whichever the concurrency produced: the chip the refused save swept, alongside or carrying a grade
        // the removal states -- the definition's delivery exactly as this refusal's, both crossing State.Grade on
        // the one dispatcher.
        changes = changes.Merge(Refusals.Select(_ => Unit.Default)).ObserveOn(MainScheduler);

        // The refusal carries the grade the failure names -- the project's own value, which completes regardless of
        // which edit or catalogue snapshot is replaying -- paired with the collection's at the refusal's dispatch,
        // handed to any install: after a running or held edit it is what holds, while after an exact but no-op same-
        // grade install it is the settled value, neither the held edit by that same value (which opens no dispatch,
        // so could stay a lost race the dispatcher refused to apply), nor -- when a rename of the grade went through
        // in the meantime -- the different live grade neither edit restores. The applied catalogue view is null where
        // the dispatcher carries none, meaning the collection holds no grade, so probed against the library, absorbed
        // by an accompanying hard catalogue error that holds its keyed-revision mark, or -- when the library answered
        // none -- by the Replayed-derived grade in place where the snap ran, the view over it not yet applied (a
        // halted dispatcher; in that window nothing prescribes a change the derived none does not, so behind the
        // Skipped-admitted derived grade it shows no transient change to bring a second one; the probe itself awaits
        // when nothing is mid-update, what is that window's answer). The project's grade is re-projected into the
        // chip whether or not it still holds, one settling the other.
        subscriptions.Add(changes.WithLatestFrom(projectGrade, (_, latest) => latest).Subscribe(grade =>
        {
            // The selection is read once so that the null check and the lookup below see the same
            // chip.
            var selected = picker.SelectedGrade;

            // The chip already maps to this grade, so the name is not shown again. The match uses
            // TGrade's default equality, which is reference equality unless TGrade overrides
            // Equals. Two equal-looking grades held as different instances would therefore still
            // be re-shown.
            if (selected is not null && Definition(selected) is { } definition && EqualityComparer<TGrade>.Default.Equals(GradeOf(definition), grade)) return;

            // Reached when nothing is selected, when the selection maps to no definition, or when
            // it maps to a different grade.
            picker.ShowSelectedByName(NameOf(grade));
        }));

        // The handler stays hooked until subscriptions is disposed. The matching Disposable below
        // removes the same delegate instance.
        picker.GradeSelected += Pick;
        subscriptions.Add(Disposable.Create(() => picker.GradeSelected -= Pick));

        // A custom grade the user types is applied on the view's change to the proposal, with no apply command, so
        // the fixed range can't be filled -- it fills at the commit. A library action is worth all clicks instead:
        // editing and duplicating a grade open the area's project-editor window for the chosen definition, removing
        // one drops it from the library. All function off the picker's commands alone.
        subscriptions.Add(picker.CreateCustomGradeCommand.SubscribeResilient(_ => StartNewGrade()));
        // Resolve throws when a chip has no definition. That throw happens inside the handler that
        // SubscribeResilient receives.
        subscriptions.Add(picker.EditGradeCommand.SubscribeResilient(choice => StartEditGrade(Resolve(choice))));
        // The duplicate opens from the resolved definition of the chosen chip, not from the
        // current selection.
        subscriptions.Add(picker.DuplicateGradeCommand.SubscribeResilient(choice => StartDuplicateGrade(Resolve(choice))));
        // Removal goes straight to RemoveGrade. Any confirmation is the delegate's to make.
        subscriptions.Add(picker.RemoveGradeCommand.SubscribeResilient(choice => RemoveGrade(Resolve(choice))));

        // A material's recognised designations name other materials' grades -- it defines none of its own -- so a
        // definition the project's checked carry doesn't yet hold is created from the recognised match (and only a
        // rematch, or a new default, after that, since the definition's Code-carried match is then recognised --
        // one the firm's project checks against), for the area to offer as an editable recognition -- what a project
        // holding no recognised designations of its own relies on to check its members at all. Only a recognised
        // designation the carry actually read as this material's grade is on offer: any other's definition is
        // another material's, defining that one's would collect the designation toward this material's carry -- see
        // DesignationCarry.RecognisedFor, the gate applied where the project's checked carry is derived.
        if (DefineRecognisedDesignation is { } defineDesignation)
            subscriptions.Add(picker.DefineRecognisedDesignationCommand.SubscribeResilient(defineDesignation));

        // A grade the project's design uses that the firm's library doesn't yet carry, named in the add editor and
        // Saved, is remembered for the project's mapping even as it waits for the firm to hold it, and is selected
        // directly -- no chip stands for it yet, so mapping it through the definition list would miss it.
        subscriptions.Add(Saved.SubscribeResilient(stored =>
        {
            // The call is null-conditional, so a null delegate only skips remembering. Selection
            // below still runs.
            RememberDefinition?.Invoke(stored);

            // ReactiveUI's Execute returns a cold observable, so this Subscribe is what actually
            // runs the selection. Without it a saved grade that already has a chip would not be
            // selected.
            if (ChoiceFor(stored) is { } saved)
                picker.SelectGradeCommand.Execute(saved).Subscribe();
            else
                SelectDirectly(stored);
        }));

        return picker;

        // The definition a chip stands for, checked, since a material's library makes grade editing its own.
        TDefinition Resolve(GradeChoice choice) =>
            Definition(choice) ?? throw new InvalidOperationException(
                $"The picker offered library actions on '{choice.Name}', which the {MaterialName} " +
                "catalogue does not carry.");
    }
}
