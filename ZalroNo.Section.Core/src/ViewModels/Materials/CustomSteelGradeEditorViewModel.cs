/*
 * Drives a form that creates, edits, duplicates or pre-fills a custom reinforcing-steel grade and
 * saves it to the steel grade library. The entry points (the show command, StartEditGrade,
 * StartDuplicateGrade, StartGradeFromDesignation) load the reactive properties and then set
 * IsOpen, while pipelines built in the constructor derive notes, ductility rows, save eligibility
 * and the reset option from those properties. Saving validates into a Ready record, calls
 * AddCustomGrade or UpdateCustomGrade, emits the stored entry on Saved, shows a toast and resets
 * the form. _editingGradeId together with IsEditMode decides between add and update. Disposing
 * removes the catalogue event handler and ends the subscriptions held in _subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Projections;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Projections;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// Holds EVERYTHING the editor needs to take a grade from empty to saved — the user typed, or a
/// recognised designation already filled in.
/// </summary>
public partial class CustomSteelGradeEditorViewModel : ReactiveObject, IDisposable
{
    private readonly SteelGradeService _library;
    private readonly ReinforcementGradeCatalog _gradeCatalog;
    private readonly IToastService _toastService;
    /// <summary>
    /// Owns the catalogue event unhook, the catalogue subject, _saved and the pipelines added with
    /// DisposeWith, so Dispose releases them together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Receives one entry per successful save, after the library has accepted it.
    /// </summary>
    private readonly Subject<SteelLibraryGrade> _saved = new();

    [Reactive] private bool _isOpen;
    [Reactive] private bool _isEditMode;
    /// <summary>
    /// Null while creating or duplicating; holds the id of the grade being edited so that
    /// validation reuses it instead of minting a new Guid.
    /// </summary>
    private string? _editingGradeId;
    [Reactive] private string _customName = "";
    [ObservableAsProperty] private string _customNameNote = "";
    /// <summary>
    /// Nullable so that a grade can be opened with no characteristic strength yet; while it is
    /// null, saving stays disabled and the Annex C note is empty.
    /// </summary>
    [Reactive] private double? _customFyk = 500;
    [Reactive] private string _customDuctilityClassTag = "B";
    [Reactive] private bool _customIsUnclassified;
    [Reactive] private double _customEpsilonUk = 5.0;
    [Reactive] private double _customHardeningRatio = 1.08;
    /// <summary>
    /// These rows are rebuilt from a fresh DuctilityForm whenever the class tag, the unclassified
    /// flag or either supplied value changes.
    /// </summary>
    [Reactive] private DuctilityProvenance _epsilonUkRow;
    [Reactive] private DuctilityProvenance _hardeningRatioRow;
    [ObservableAsProperty] private bool _anythingToHandBackToTheCode;
    [Reactive] private BondType _customBond;
    [Reactive] private ReinforcementForming _customForming = ReinforcementForming.UnspecifiedByStandard.Anonymous;
    [Reactive] private string _customDescription = "";
    [ObservableAsProperty] private string _formingNote = "";
    [ObservableAsProperty] private bool _canSaveCustomGrade;
    [ObservableAsProperty] private string _customAnnexCScopeNote = "";

    /// <summary>
    /// Callers subscribe here to learn which library entry was just stored.
    /// </summary>
    public IObservable<SteelLibraryGrade> Saved => _saved;

    public GradePropertyRow Es { get; }

    /// <summary>
    /// A tag names a bullet in the segment below, whatever else it is for — so setting one NAMES
    /// ONE, and a tag no member carries refuses at the write, never at a glyph.
    /// </summary>
    public string CustomBondTag
    {
        // The getter is recomputed from CustomBond, so the constructor raises a change for this
        // property whenever CustomBond changes.
        get => BondTypeCopy.Key(CustomBond);
        set => CustomBond = BondTypeCopy.FromKey(value)
            ?? throw new InvalidOperationException("The bond segment tag '" + value + "' names no bar surface.");
    }

    public string CustomFormingTag
    {
        get => ReinforcementFormingCopy.Key(CustomForming);
        set
        {
            // An unknown tag throws before any state changes, so a bad write never leaves the form
            // half-updated.
            var forming = ReinforcementFormingCopy.FromKey(value)
                ?? throw new InvalidOperationException("The forming segment tag '" + value + "' names no forming method.");
            // Writing the tag that is already shown keeps the current CustomForming instance
            // rather than replacing it with the one FromKey returns.
            if (ReinforcementFormingCopy.Key(CustomForming) != value) CustomForming = forming;
        }
    }

    public CustomSteelGradeEditorViewModel(
        SteelGradeService library,
        ReinforcementGradeCatalog gradeCatalog,
        IToastService toastService)
    {
        _library = library;
        _gradeCatalog = gradeCatalog;
        _toastService = toastService;

        // The elastic modulus row starts from a printed value of 200.0; a stated value overrides
        // it until ResetToCodeValues clears Stated.
        Es = new GradePropertyRow(CodeDerivation.Printed(200.0, "EC2 §3.2.7(4)"));

        (EpsilonUkRow, HardeningRatioRow) = DuctilityForm.Rows();

        // A BehaviorSubject so that CombineLatest below emits for the first name without waiting
        // for a catalogue event.
        var catalogueChanged = new BehaviorSubject<Unit>(Unit.Default);
        void OnCatalogueChanged() => catalogueChanged.OnNext(Unit.Default);

        _gradeCatalog.GradesChanged += OnCatalogueChanged;

        // Unhooks the handler on Dispose so that the catalogue does not keep this view model
        // alive.
        _subscriptions.Add(Disposable.Create(() => _gradeCatalog.GradesChanged -= OnCatalogueChanged));
        _subscriptions.Add(catalogueChanged);
        _subscriptions.Add(_saved);

        // Save needs a non-blank name and fyk from 200 to 700 inclusive; a null fyk fails the
        // pattern. Unclassified steel also needs eps above 0 and a ratio of at least 1.0, e.g. eps
        // 5.0 with ratio 0.98 is refused.
        _canSaveCustomGradeHelper = this
            .WhenAnyValue(x => x.CustomName, x => x.CustomFyk, x => x.CustomIsUnclassified,
                x => x.CustomEpsilonUk, x => x.CustomHardeningRatio,
                (name, fyk, unclassified, eps, ratio) =>
                    !string.IsNullOrWhiteSpace(name) &&
                    fyk is >= 200 and <= 700 &&
                    (!unclassified || eps > 0 && ratio >= 1.0))
            .ToProperty(this, x => x.CanSaveCustomGrade)
            .DisposeWith(_subscriptions);

        // Re-runs on a catalogue change even if the name is unchanged, so the note appears once a
        // built-in grade with the same trimmed name is published.
        _customNameNoteHelper = this
            .WhenAnyValue(x => x.CustomName)
            .CombineLatest(catalogueChanged, (name, _) => name)
            .Select(name => _gradeCatalog.PublishedAs(name?.Trim() ?? "").FirstOrDefault(g => !g.IsCustom))
            .Select(existing => existing is null
                ? ""
                : MaterialProvenanceCopy.NameAlreadyPublished(existing.Library.Name, existing.Name))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CustomNameNote);

        _customAnnexCScopeNoteHelper = this
            .WhenAnyValue(x => x.CustomFyk, x => x.CustomIsUnclassified,
                x => x.CustomEpsilonUk, x => x.CustomHardeningRatio,
                (fyk, unclassified, eps, ratio) => fyk is { } f
                    ? AnnexCScopeCopy.For(f, unclassified, eps, ratio)
                    : "")
            .ToProperty(this, x => x.CustomAnnexCScopeNote);

        // Each new forming value produces its note text.
        _formingNoteHelper = this
            .WhenAnyValue(x => x.CustomForming)
            .Select(ReinforcementFormingCopy.NoteFor)
            .ToProperty(this, x => x.FormingNote)
            .DisposeWith(_subscriptions);

        // The tag properties are computed, so their change has to be raised by hand when the
        // underlying value moves.
        this.WhenAnyValue(x => x.CustomForming)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CustomFormingTag)))
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.CustomBond)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CustomBondTag)))
            .DisposeWith(_subscriptions);

        // While the grade is classified, picking a class or leaving unclassified copies that
        // class's epsilon and hardening ratio into the editable fields; when unclassified, the
        // user's supplied values are left untouched.
        this.WhenAnyValue(x => x.CustomDuctilityClassTag, x => x.CustomIsUnclassified)
            .Where(t => !t.Item2)
            .Subscribe(_ =>
            {
                var ductilityClass = DuctilityForm.ClassNamed()!;
                CustomEpsilonUk = ductilityClass.EpsilonUk_Percent!.Value;
                CustomHardeningRatio = ductilityClass.HardeningRatio!.Value;
            })
            .DisposeWith(_subscriptions);

        // Each of the four inputs feeds DuctilityForm, so any one of them changing rebuilds both
        // rows.
        Observable.Merge(
                this.WhenAnyValue(x => x.CustomDuctilityClassTag).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.CustomIsUnclassified).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.CustomEpsilonUk).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.CustomHardeningRatio).Select(_ => Unit.Default))
            .Subscribe(_ =>
            {
                var (epsilonUk, hardeningRatio) = DuctilityForm.Rows();
                EpsilonUkRow = epsilonUk;
                HardeningRatioRow = hardeningRatio;
            })
            .DisposeWith(_subscriptions);

        // Fyk is merged in because the ductility half of the test depends on whether Table C1
        // covers the current strength, not only on the unclassified flag.
        _anythingToHandBackToTheCodeHelper = Observable.Merge(
                Es.WhenAnyValue(x => x.IsStated).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.CustomIsUnclassified).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.CustomFyk).Select(_ => Unit.Default))
            .Select(_ => Es.IsStated || TheDuctilityCanGoBackToItsClass)
            .ToProperty(this, x => x.AnythingToHandBackToTheCode)
            .DisposeWith(_subscriptions);

        // All four commands are passed to the shared extension together with the subscription
        // container.
        _subscriptions.SubscribeCommandErrors(
            SaveCustomGradeCommand,
            CancelCustomGradeCommand,
            ShowCustomGradeFormCommand,
            ResetToCodeValuesCommand);
    }

    [ReactiveCommand]
    private void ShowCustomGradeForm()
    {
        // Clearing the id and edit flag makes a later save add a new grade.
        _editingGradeId = null;
        IsEditMode = false;
        ResetForm();
        IsOpen = true;
    }

    /// <summary>
    /// Edit any grade that ISN'T one the code ships.
    /// </summary>
    public void StartEditGrade(SteelLibraryGrade grade)
    {
        // Built-in grades are returned from without loading anything or opening the form.
        if (grade.IsBuiltIn) return;

        _editingGradeId = grade.Id;
        IsEditMode = true;

        var g = grade.Grade;
        CustomName = g.Name;
        CustomFyk = g.Fyk_MPa;
        Es.Load(g.EsOverride);
        CustomBond = g.Bond;
        CustomForming = g.Forming;
        CustomDescription = g.Description ?? "";
        // When the stored grade is unclassified its supplied values are loaded; the class-copy
        // pipeline skips unclassified grades, so it does not overwrite them.
        CustomIsUnclassified = g.Ductility is DuctilityClass.Unclassified;
        if (g.Ductility is DuctilityClass.Unclassified unclassified)
        {
            CustomEpsilonUk = unclassified.SuppliedEpsilonUk_Percent;
            CustomHardeningRatio = unclassified.SuppliedHardeningRatio;
        }
        // An unclassified grade keeps the current tag, which then reapplies if the user switches
        // back to a class.
        CustomDuctilityClassTag = g.Ductility.Match(ifA: "A", ifB: "B", ifC: "C", ifUnclassified: CustomDuctilityClassTag);

        IsOpen = true;
    }

    public void StartDuplicateGrade(SteelLibraryGrade grade)
    {
        // Loads everything through the edit path, then drops the id and edit flag so the save adds
        // a new grade under a new id.
        StartEditGrade(grade);
        _editingGradeId = null;
        IsEditMode = false;
        CustomName = "Copy of " + grade.Grade.Name;
    }

    public void StartGradeFromDesignation(RecognisedReinforcement recognised)
    {
        _editingGradeId = null;
        IsEditMode = false;

        ResetForm();
        CustomName = recognised.Designation.Designation;
        // Strength is cleared so the user has to enter one before the save command becomes
        // available.
        CustomFyk = null;
        CustomBond = recognised.Bond;
        CustomForming = recognised.Forming;
        CustomDescription = recognised.Designation.EditorSourceNote;

        CustomIsUnclassified = recognised.Ductility is DuctilityClass.Unclassified;
        if (recognised.Ductility is DuctilityClass.Unclassified unclassified)
        {
            CustomEpsilonUk = unclassified.SuppliedEpsilonUk_Percent;
            CustomHardeningRatio = unclassified.SuppliedHardeningRatio;
        }
        CustomDuctilityClassTag = recognised.Ductility.Match(ifA: "A", ifB: "B", ifC: "C", ifUnclassified: CustomDuctilityClassTag);

        IsOpen = true;
    }

    /// <summary>
    /// Built new on each access, so it always reflects the four current property values.
    /// </summary>
    private CustomGradeDuctilityForm DuctilityForm => new(CustomIsUnclassified, CustomDuctilityClassTag, CustomEpsilonUk, CustomHardeningRatio);

    /// <summary>
    /// True only for unclassified steel whose fyk is set and covered by Table C1, e.g. unclassified
    /// with fyk null gives false.
    /// </summary>
    private bool TheDuctilityCanGoBackToItsClass =>
        CustomIsUnclassified && CustomFyk is { } fyk && DuctilityClass.TableC1Covers(fyk);

    private IObservable<bool> WhenCanSaveCustomGrade => this.WhenAnyValue(x => x.CanSaveCustomGrade);

    [ReactiveCommand(CanExecute = nameof(WhenCanSaveCustomGrade))]
    private void SaveCustomGrade()
    {
        // A Refused result returns quietly; the command's CanExecute has already required a valid
        // name and strength.
        if (ValidateCustomGrade() is not CustomGradeValidation.Ready(var grade, var isEdit)) return;

        var edit = isEdit
            ? _library.UpdateCustomGrade(grade)
            : _library.AddCustomGrade(grade);
        // A null result from the library leaves the form open with its values and shows an info
        // toast naming the grade.
        if (edit is not { } saved)
        {
            _toastService.Show(GradeLibraryCopy.NoLongerInYourLibrary(grade.Grade.Name), ToastType.Info);
            return;
        }

        IsOpen = false;
        IsEditMode = false;
        _editingGradeId = null;

        // Emitted before the form is reset; the entry comes from the library result, not from the
        // form fields.
        _saved.OnNext(saved.Entry);

        var (message, toastType) = !isEdit
            ? GradeLibraryNotice.ForNewGrade(saved.Entry.Grade.Name, null, saved.Saved)
            : GradeLibraryNotice.ForCorrectedGrade(saved.Entry.Grade.Name, saved.Saved);
        _toastService.Show(message, toastType);

        // Edit state was already cleared above, so the reset here only restores default field
        // values.
        ResetForm();
    }

    [ReactiveCommand]
    private void CancelCustomGrade()
    {
        IsOpen = false;
        IsEditMode = false;
        _editingGradeId = null;
        ResetForm();
    }

    private IObservable<bool> WhenAnythingToHandBackToTheCode => this.WhenAnyValue(x => x.AnythingToHandBackToTheCode);

    [ReactiveCommand(CanExecute = nameof(WhenAnythingToHandBackToTheCode))]
    private void ResetToCodeValues()
    {
        // Clearing Stated drops any elastic modulus override.
        Es.Stated = null;

        // Turning off unclassified triggers the class-copy pipeline, which restores epsilon and
        // hardening ratio from the current class tag.
        if (TheDuctilityCanGoBackToItsClass)
            CustomIsUnclassified = false;
    }

    private void ResetForm()
    {
        // Epsilon and hardening ratio are not set here; setting the unclassified flag to false and
        // the tag to B lets the class-copy pipeline refill them from class B.
        CustomName = "";
        CustomFyk = 500;
        CustomIsUnclassified = false;
        CustomDuctilityClassTag = "B";
        Es.Stated = null;
        CustomBond = BondType.HighBond;
        CustomForming = ReinforcementForming.UnspecifiedByStandard.Anonymous;
        CustomDescription = "";
    }

    /// <summary>
    /// Removes the catalogue handler and ends the subscriptions held in the container.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();

    private CustomGradeValidation ValidateCustomGrade()
    {
        // Both the flag and an id are needed for an update; otherwise the grade is added under a
        // fresh Guid.
        var isEdit = IsEditMode && _editingGradeId != null;

        // A missing strength or a ductility that cannot be described refuses the save without a
        // message.
        if (CustomFyk is not { } fyk) return new CustomGradeValidation.Refused();
        if (DuctilityForm.Described() is not { } ductility) return new CustomGradeValidation.Refused();

        return new CustomGradeValidation.Ready(new SteelLibraryGrade
        {
            Id = isEdit ? _editingGradeId! : Guid.NewGuid().ToString(),
            Grade = ReinforcementGrade.CodeDerived(CustomName.Trim(), fyk, ductility, CustomBond) with
            {
                EsOverride = Es.Override,
                Forming = CustomForming,
                Description = string.IsNullOrWhiteSpace(CustomDescription) ? null : CustomDescription.Trim(),
            },
        }, isEdit);
    }

    /// <summary>
    /// The private constructor closes the hierarchy, so Refused and Ready are the only results.
    /// </summary>
    private abstract record CustomGradeValidation
    {
        private CustomGradeValidation() { }

        public sealed record Refused : CustomGradeValidation;

        public sealed record Ready(SteelLibraryGrade Grade, bool IsEdit) : CustomGradeValidation;
    }
}
