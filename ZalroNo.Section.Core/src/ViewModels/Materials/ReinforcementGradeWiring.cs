using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using DomainReinforcementGrade = ZalroNo.Section.DomainObjects.Materials.ReinforcementGrade;

namespace ZalroNo.Section.Core.ViewModels.Materials;

// The reinforcement-picker wiring, built once and handed to a reinforcement picker. The nested
// kinds differ only in whether a saved grade is remembered and the project's grade reselected
// after a removal: WithEntryPointer does both, WithoutEntryPointer neither.
internal abstract record ReinforcementGradeWiring
{
    private const string MaterialName = "reinforcement";

    public required ReinforcementGradeCatalog Catalog { get; init; }

    public required CustomSteelGradeEditorViewModel Editor { get; init; }

    public required SteelGradeService Library { get; init; }

    public required IToastService Toasts { get; init; }

    public required IObservable<DomainReinforcementGrade> ProjectGrade { get; init; }

    public required IObservable<RefusedEdit> Refusals { get; init; }

    public required IScheduler MainScheduler { get; init; }

    public required Action<GradeChoice> Pick { get; init; }

    public required bool OffersQuickAccess { get; init; }

    public required Action<SteelLibraryGrade> SelectDirectly { get; init; }

    private protected abstract Action<SteelLibraryGrade> RememberSaved { get; }

    // Run after a removal and after its undo, so the picker shows the library's current state.
    private protected abstract Action Reselect { get; }

    /// <summary>
    /// Private protected, so only derived types in this assembly can call it.
    /// </summary>
    private protected ReinforcementGradeWiring()
    {
    }

    /// <summary>
    /// Any designation the picker offers must be one the catalogue recognises. Otherwise defining
    /// it throws rather than opening an empty form.
    /// </summary>
    public GradePickerViewModel Build(CompositeDisposable subscriptions) =>
        new GradePickerWiring<SteelLibraryGrade, DomainReinforcementGrade>
        {
            Catalog = Catalog,
            MaterialName = MaterialName,
            ProjectGrade = ProjectGrade,
            GradeOf = stored => stored.Grade,
            NameOf = grade => grade.Name,
            Refusals = Refusals,
            MainScheduler = MainScheduler,
            Definition = choice => Catalog.Definition(choice.Id),
            ChoiceFor = stored => Catalog.Find(stored.Id),
            Pick = Pick,
            OffersQuickAccess = OffersQuickAccess,
            Saved = Editor.Saved,
            RememberDefinition = RememberSaved,
            SelectDirectly = SelectDirectly,
            StartNewGrade = () => Editor.ShowCustomGradeFormCommand.Execute().Subscribe(),
            StartEditGrade = Editor.StartEditGrade,
            StartDuplicateGrade = Editor.StartDuplicateGrade,
            RemoveGrade = Remove,
            DefineRecognisedDesignation = designation => Editor.StartGradeFromDesignation(
                Catalog.RecognisedDefinition(designation.Designation)
                ?? throw new InvalidOperationException(
                    $"The picker offered an answer for {designation.Designation}, which the " +
                    $"{MaterialName} catalogue does not recognise.")),
        }.Build(subscriptions);

    // Removing a custom grade announces its undo.
    private void Remove(SteelLibraryGrade grade)
    {
        // Built-in grades are never removed, and a null grade is ignored.
        if (grade is null || grade.IsBuiltIn)
        {
            return;
        }

        // Null is "it has already gone"; nothing to offer undoing.
        if (Library.RemoveCustomGrade(grade.Id) is not { } removed)
        {
            return;
        }

        // Null for WithoutEntryPointer, so nothing is reselected there. This runs before the toast
        // so the picker already reflects the removal when the undo is offered.
        Reselect?.Invoke();

        // The undo restores the removed entry and then reselects again, so the project's grade can
        // be picked back up once its grade returns.
        UndoableGradeDeletion.Announce(
            Toasts,
            removed.Entry.Grade.Name,
            removed,
            () => Library.RestoreCustomGrade(removed.Entry),
            () => Reselect?.Invoke());
    }

    public sealed record WithEntryPointer : ReinforcementGradeWiring
    {
        public required Action<SteelLibraryGrade> RememberDefinition { get; init; }

        /// <summary>
        /// Read at reselect time rather than when the wiring is built, so it gives the grade in
        /// force at the removal or undo.
        /// </summary>
        public required Func<DomainReinforcementGrade> ProjectGradeNow { get; init; }

        private protected override Action<SteelLibraryGrade> RememberSaved => stored =>
            RememberDefinition(stored);

        // The grade in force is read from the project and looked up among the custom grades.
        private protected override Action Reselect => () =>
            RememberDefinition(Library.FindCustomByDefinition(ProjectGradeNow()));
    }

    public sealed record WithoutEntryPointer : ReinforcementGradeWiring
    {
        /// <summary>
        /// Null, so the picker wiring gets no way to remember a saved grade.
        /// </summary>
        private protected override Action<SteelLibraryGrade> RememberSaved => null;

        private protected override Action Reselect => null;
    }
}
