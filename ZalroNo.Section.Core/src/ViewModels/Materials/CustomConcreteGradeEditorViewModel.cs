using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Extensions;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Telemetry;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
///     The custom-grade editor: the one place a user supplies a grade by hand, opened fresh
///     (<see cref="ShowCustomGradeFormCommand" />) or on an existing grade —
///     <see cref="StartEditGrade" /> to set a custom grade's strength and properties, or
///     <see cref="StartDuplicateGrade" /> for a copy. <see cref="Saved" /> is the one channel a saved grade
///     leaves by; the <see cref="Properties" /> are the five material properties the form can also state.
/// </summary>
/// <remarks>
///     <para>
///         Like the other editors the form is wrapped in the same audited boundary
///         (<see cref="ReactiveCommandErrorExtensions.SubscribeCommandErrors" />), so a failing save raises a
///         logged error rather than faulting silently. <see cref="CustomName" /> is the grade's Name: what a
///         section's grades are shown, and looked up, by.
///     </para>
/// </remarks>
public partial class CustomConcreteGradeEditorViewModel : ReactiveObject, IDisposable
{
    private readonly MaterialLibraryService _library;
    private readonly ConcreteGradeCatalog _gradeCatalog;
    private readonly Func<IEurocode2Version> _edition;
    private readonly ITelemetryService _telemetryService;
    private readonly IToastService _toastService;
    private readonly CompositeDisposable _subscriptions = new();

    private readonly Subject<ConcreteLibraryGrade> _saved = new();

    [Reactive] private bool _isOpen;

    /// <summary>
    ///     <c>True</c> while the form is editing an existing catalogued grade; <c>false</c> when it is creating
    ///     a new one. On a save, an edit is applied in place (<see cref="MaterialLibraryService.UpdateGradeInLibrary" />)
    ///     via the tracked <see cref="_editingGradeId" /> row rather than added to the owning library. Cleared on
    ///     cancel, on a save, and by <see cref="ShowCustomGradeForm" /> (which opens a fresh, empty add-mode
    ///     form).
    /// </summary>
    [Reactive] private bool _isEditMode;

    /// <summary>
    ///     The id of the catalogued <see cref="ConcreteLibraryGrade" /> the editor is modifying in edit mode,
    ///     set by <see cref="StartEditGrade" /> and cleared on cancel, save, and
    ///     <see cref="ShowCustomGradeForm" />. <c>null</c> in add mode. Id-keyed (not positional) so the saved
    ///     update still resolves if another grade is removed or added to the library meanwhile.
    /// </summary>
    private string? _editingGradeId;

    /// <summary>
    ///     The rendered (LaTeX) symbol of the characteristic strength.
    /// </summary>
    public const string FckSymbol = @"f_{\mathrm{ck}}";

    /// <summary>
    ///     The accepted band of the characteristic strength, in MPa, and the form's default strength.
    /// </summary>
    private const double MinFck_MPa = 12, MaxFck_MPa = 90, DefaultFck_MPa = 30;

    [Reactive] private string _customName = "Custom";

    /// <summary>
    ///     The grade's name versus the library — <see cref="MaterialProvenanceCopy.NameAlreadyPublished" />,
    ///     a warning to carry on: a section names a grade, so two with one name read backwards.
    /// </summary>
    [ObservableAsProperty] private string? _customNameNote = "";

    /// <summary>
    ///     The grade's characteristic strength, <c>fck</c>, in MPa — a value from 12 to 90 MPa is all the
    ///     form saves (<see cref="CanSaveCustomGrade" />).
    /// </summary>
    [Reactive] private double? _customFck = DefaultFck_MPa;

    /// <summary>
    ///     <c>True</c> when any of the five properties is one the user stated. Drives whether the form offers
    ///     to give them back to the code (<see cref="ResetToCodeValuesCommand" />).
    /// </summary>
    [ObservableAsProperty] private bool _anyPropertyIsStated;

    [Reactive] private string _customDescription = "";

    /// <summary>
    ///     <c>True</c> while the grade can be saved — a name and a strength inside the formulas' published
    ///     band (<see cref="MinFck_MPa" />–<see cref="MaxFck_MPa" />). The command's gate and the editor's
    ///     confirm button's enablement.
    /// </summary>
    [ObservableAsProperty] private bool _canSaveCustomGrade;

    /// <summary>
    ///     The number of decimal places a property's derived value is rendered to.
    /// </summary>
    private const int RowDecimals = 2;

    private readonly ObservableAsPropertyHelper<string?> _customNameNoteHelper;

    private readonly ObservableAsPropertyHelper<bool> _anyPropertyIsStatedHelper;

    /// <summary>
    ///     Gates the confirm button: a name and a strength inside the formulas' published band. The property
    ///     values are whatever the user states; anything blank is code-derived anyway, so it is never a reason
    ///     to refuse the grade.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _canSaveCustomGradeHelper;

    /// <summary>Every grade the form saves, as it was saved.</summary>
    public IObservable<ConcreteLibraryGrade> Saved => _saved;

    public GradePropertyRow Fcm { get; }

    public GradePropertyRow Fctm { get; }

    public GradePropertyRow Fctk { get; }

    public GradePropertyRow Ecm { get; }

    public GradePropertyRow Ecu3 { get; }

    public IReadOnlyList<GradePropertyRow> Properties { get; }

    public CustomConcreteGradeEditorViewModel(
        MaterialLibraryService library,
        ConcreteGradeCatalog gradeCatalog,
        Func<IEurocode2Version> edition,
        ITelemetryService telemetryService,
        IToastService toastService)
    {
        _library = library;
        _gradeCatalog = gradeCatalog;
        _edition = edition;
        _telemetryService = telemetryService;
        _toastService = toastService;

        // The derivations start at DefaultFck_MPa: the grade the form opens on.
        var derived = GradeDescribedBy(DefaultFck_MPa);
        // The general template takes only the strength; the resolved expressions take the whole
        // grade.
        Pressure fck = DefaultFck_MPa.Megapascals();

        Fcm = new GradePropertyRow(
            Derivation(MaterialExprs.Fcm(derived).Expr, MaterialExprs.Fcm(fck).Expr));
        Fctm = new GradePropertyRow(
            Derivation(MaterialExprs.Fctm(derived).Expr, MaterialExprs.Fctm(fck).Expr));
        Fctk = new GradePropertyRow(
            Derivation(MaterialExprs.Fctk(derived).Expr, MaterialExprs.Fctk(fck).Expr));
        Ecm = new GradePropertyRow(EcmDerivation(derived, fck));
        Ecu3 = new GradePropertyRow(
            Derivation(MaterialExprs.Ecu3(derived).Expr, MaterialExprs.Ecu3(fck).Expr));
        // The re-derivation, the stated check and the reset below all walk this list, so a row
        // left out of it would never re-derive or reset.
        Properties = [Fcm, Fctm, Fctk, Ecm, Ecu3];

        // The catalogue's arrival is the editor's — a name already published is worth saying, and the
        // note lives here, on the form.
        var catalogueChanged = new BehaviorSubject<Unit>(Unit.Default);
        Action catalogueChangedHandler = () => catalogueChanged.OnNext(Unit.Default);
        gradeCatalog.GradesChanged += catalogueChangedHandler;
        // Detached on Dispose so the catalogue's event does not keep the editor alive.
        _subscriptions.Add(Disposable.Create(() => gradeCatalog.GradesChanged -= catalogueChangedHandler));
        _subscriptions.Add(catalogueChanged);
        // Saved's subject is disposed along with the editor.
        _subscriptions.Add(_saved);

        // A change to the strength, or to a property's statement, re-derives; a row's own derived value
        // never feeds back here (rows compute, they do not drive).
        Observable.Merge([
                this.WhenAnyValue(x => x.CustomFck).Select(_ => Unit.Default),
                ..Properties.Select(row => row.WhenAnyValue(x => x.Stated).Select(_ => Unit.Default))
            ])
            .Subscribe(_ => Rederive())
            .DisposeWith(_subscriptions);

        _anyPropertyIsStatedHelper = Observable
            .Merge(Properties.Select(row => row.WhenAnyValue(x => x.IsStated)))
            .Select(_ => Properties.Any(row => row.IsStated))
            .ToProperty(this, x => x.AnyPropertyIsStated)
            .DisposeWith(_subscriptions);

        _customNameNoteHelper = this.WhenAnyValue(x => x.CustomName)
            .CombineLatest(catalogueChanged, (name, _) => name)
            .Select(name => _gradeCatalog.PublishedAs(name?.Trim() ?? "").FirstOrDefault(g => !g.IsCustom))
            .Select(clash => clash == null
                ? ""
                : MaterialProvenanceCopy.NameAlreadyPublished(clash.Library.Name, clash.Name))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CustomNameNote);

        _canSaveCustomGradeHelper = this.WhenAnyValue(x => x.CustomName, x => x.CustomFck)
            .Select(tuple =>
            {
                (string? name, double? fck) = tuple;
                // A whitespace-only name or a null strength both disable saving.
                return !string.IsNullOrWhiteSpace(name) &&
                       fck is { } value && value >= MinFck_MPa && value <= MaxFck_MPa;
            })
            .ToProperty(this, x => x.CanSaveCustomGrade)
            .DisposeWith(_subscriptions);

        _subscriptions.SubscribeCommandErrors(SaveCustomGradeCommand, CancelCustomGradeCommand,
            ShowCustomGradeFormCommand, ResetToCodeValuesCommand);
    }

    [ReactiveCommand]
    private void ShowCustomGradeForm()
    {
        // Edit state is cleared before the reset, so the reopened form can never save over the
        // last edited grade.
        _editingGradeId = null;
        IsEditMode = false;
        ResetForm();
        IsOpen = true;
    }

    /// <summary>
    ///     Opens the editor on an existing <paramref name="grade" /> for editing, pre-filling the Name, the
    ///     Fck statement, and every stated property, and switching the editor into edit mode so that saving
    ///     updates that grade in place (keyed by its id) rather than adding a fresh row to the owning
    ///     library.
    /// </summary>
    public void StartEditGrade(ConcreteLibraryGrade grade)
    {
        _editingGradeId = grade.Id;
        IsEditMode = true;
        ConcreteGrade c = grade.Grade;
        CustomName = c.Name;
        CustomFck = c.Fck_MPa;
        Fcm.Load(c.FcmOverride);
        Fctm.Load(c.FctmOverride);
        Fctk.Load(c.Fctk005Override);
        Ecm.Load(c.EcmOverride);
        Ecu3.Load(c.EpsilonCu3Override);
        // A grade with no description shows as an empty box.
        CustomDescription = c.Description ?? "";
        IsOpen = true;
    }

    /// <summary>
    ///     Opens the editor on a copy of <paramref name="grade" /> — every strength and every statement of it —
    ///     named "Copy of …", and in add mode (saving adds a fresh row to the library, leaving the original
    ///     untouched).
    /// </summary>
    public void StartDuplicateGrade(ConcreteLibraryGrade grade)
    {
        // StartEditGrade runs first so every field and row is filled and the form opens; the
        // edit-mode state it sets is then cleared, so saving the copy adds a new row and leaves
        // the original untouched.
        StartEditGrade(grade);
        _editingGradeId = null;
        IsEditMode = false;
        CustomName = "Copy of " + grade.Grade.Name;
    }

    /// <summary>
    ///     Opens the editor on a grade named from a recognised designation, leading with the designation
    ///     (not "Custom") so the new row reads as that grade, and the recognised source's note as its
    ///     description. Add mode through and through: saving adds a fresh row, the user's own.
    /// </summary>
    public void StartGradeFromDesignation(RecognisedDesignation recognised)
    {
        ArgumentNullException.ThrowIfNull(recognised);
        _editingGradeId = null;
        IsEditMode = false;
        // Reset first so no earlier statement or description survives; the designation then
        // replaces the default name.
        ResetForm();
        CustomName = recognised.Designation;
        // No number rides the designation: the strength is the user's to state.
        CustomFck = null;
        CustomDescription = recognised.EditorSourceNote;
        IsOpen = true;
    }

    private IObservable<bool> WhenCanSaveCustomGrade => this.WhenAnyValue(x => x.CanSaveCustomGrade);

    [ReactiveCommand(CanExecute = nameof(WhenCanSaveCustomGrade))]
    private void SaveCustomGrade()
    {
        // Revalidate at the flip point in case the command's gate and the form's value disagree.
        if (CustomFck is not ( >= MinFck_MPa and <= MaxFck_MPa ))
        {
            return;
        }

        double fck = CustomFck.Value;

        ConcreteLibraryGrade saved = new()
        {
            Id = IsEditMode && _editingGradeId != null ? _editingGradeId : Guid.NewGuid().ToString(),
            Grade = GradeDescribedByTheForm(fck) with
            {
                Description = string.IsNullOrWhiteSpace(CustomDescription)
                    ? null
                    : CustomDescription.Trim()
            }
        };
        if (IsEditMode && _editingGradeId != null)
        {
            // Applies the properties to the grade in place, keyed by id. When the grade is no longer in the
            // library the user is told so and the form stays open.
            LibraryEdit<ConcreteLibraryGrade>? updated = _library.UpdateGradeInLibrary(_editingGradeId, saved);
            // A null result means the id is no longer in the library. The form stays open in edit
            // mode with the same id, so the user keeps what they entered.
            if (updated is not { } edit)
            {
                _toastService.Show(GradeLibraryCopy.NoLongerInYourLibrary(saved.Grade.Name), ToastType.Warning);
                return;
            }

            // Saved takes the library's stored entry, so Saved emits what the library holds rather
            // than what the form built.
            saved = edit.Entry;
            (string message, ToastType type) = GradeLibraryNotice.ForCorrectedGrade(saved.Grade.Name, edit.Saved);
            _toastService.Show(message, type);
        }
        else
        {
            // New grades always go to the default user library, which is created if it does not
            // yet exist.
            ConcreteLibrary defaultLibrary = _library.GetOrCreateDefaultUserLibrary();
            (ConcreteLibraryGrade entry, bool written) = _library.AddGradeToLibrary(defaultLibrary.Id, saved);
            saved = entry;
            (string message, ToastType type) =
                GradeLibraryNotice.ForNewGrade(saved.Grade.Name, defaultLibrary.Name, written);
            _toastService.Show(message, type);
            // Usage is recorded only for added grades, not edits. Fck is sent with no decimals,
            // e.g. 37.6 becomes "38".
            _telemetryService.TrackFeatureUsage("Material.CustomGradeCreated", new Dictionary<string, string>
            {
                ["GradeName"] = saved.Grade.Name,
                ["Fck"] = saved.Grade.Fck_MPa.ToString("F0")
            });
        }

        // The edit state is cleared and the grade is published before the reset. The saved grade
        // is already built, so resetting afterwards cannot alter what subscribers receive.
        IsOpen = false;
        IsEditMode = false;
        _editingGradeId = null;
        _saved.OnNext(saved);
        ResetForm();
    }

    [ReactiveCommand]
    private void CancelCustomGrade()
    {
        // Cancelling discards the form; nothing is emitted on Saved.
        IsOpen = false;
        IsEditMode = false;
        _editingGradeId = null;
        ResetForm();
    }

    private IObservable<bool> WhenAnyPropertyIsStated => this.WhenAnyValue(x => x.AnyPropertyIsStated);

    /// <summary>
    ///     Leaves every one of the five properties to the code again — its derived value is the grade's.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenAnyPropertyIsStated))]
    private void ResetToCodeValues()
    {
        LeaveEveryPropertyToTheCode();
    }

    private void ResetForm()
    {
        CustomName = "Custom";
        // Setting the default strength re-derives the rows from 30 MPa.
        CustomFck = DefaultFck_MPa;
        LeaveEveryPropertyToTheCode();
        CustomDescription = "";
    }

    /// <summary>Gives the five properties back to the code, so their calculation steps stand on their own.</summary>
    private void LeaveEveryPropertyToTheCode()
    {
        foreach (GradePropertyRow row in Properties)
        {
            // Each change fires the Stated merge, so every row cleared here triggers a
            // re-derivation.
            row.Stated = null;
        }
    }

    /// <summary>
    ///     Re-derives every row from the current strength and statements — each as the grade it would be with
    ///     this property code-derived, and as the code's general formula for that strength. A blank or
    ///     out-of-band strength changes nothing (the figures keep their last sound values).
    /// </summary>
    private void Rederive()
    {
        // A blank or out-of-band strength leaves every row's figures as they were, so typing
        // through, say, "1" on the way to "15" does not clear them.
        if (CustomFck is not ( >= MinFck_MPa and <= MaxFck_MPa ))
        {
            return;
        }

        double fck = CustomFck.Value;
        ConcreteGrade described = GradeDescribedByTheForm(fck);
        Pressure fckPressure = fck.Megapascals();
        // The row's own override is put back to code-derived so its line shows the code's value,
        // while the other stated properties still feed in; a stated fcm, for instance, can still
        // reach the Ecm line.
        Fcm.FromTheCode = Derivation(
            MaterialExprs.Fcm(described with { FcmOverride = Derived }).Expr,
            MaterialExprs.Fcm(fckPressure).Expr);
        Fctm.FromTheCode = Derivation(
            MaterialExprs.Fctm(described with { FctmOverride = Derived })
                .Expr,
            MaterialExprs.Fctm(fckPressure).Expr);
        Fctk.FromTheCode = Derivation(
            MaterialExprs.Fctk(described with
            {
                Fctk005Override = Derived
            }).Expr,
            MaterialExprs.Fctk(fckPressure).Expr);
        Ecm.FromTheCode = EcmDerivation(
            described with { EcmOverride = Derived }, fckPressure);
        Ecu3.FromTheCode = Derivation(
            MaterialExprs.Ecu3(described with { EpsilonCu3Override = Derived })
                .Expr,
            MaterialExprs.Ecu3(fckPressure).Expr);
    }

    /// <summary>
    ///     The grade the form has described — the name and strength from their inputs, plus every stated
    ///     property as the grade's own.
    /// </summary>
    private ConcreteGrade GradeDescribedByTheForm(double fck_MPa) => GradeDescribedBy(fck_MPa) with
    {
        FcmOverride = Fcm.Override,
        FctmOverride = Fctm.Override,
        Fctk005Override = Fctk.Override,
        EcmOverride = Ecm.Override,
        EpsilonCu3Override = Ecu3.Override
    };

    /// <summary>The grade the code gives for this name and strength, every property code-derived.</summary>
    private ConcreteGrade GradeDescribedBy(double fck_MPa) => ConcreteGrade.CodeDerived(CustomName.Trim(), fck_MPa);

    /// <summary>
    /// The shared marker for a property left to the code.
    /// </summary>
    private static MaterialOverride<double> Derived => MaterialOverride<double>.CodeDerived.Instance;

    /// <summary>
    ///     The derivation a row shows: how this grade, as the code gives it, works the formula, and how any
    ///     grade gives it — the code's template for the property.
    /// </summary>
    private static CodeDerivation Derivation(Expr resolved, Expr general)
    {
        return CodeDerivation.Of(resolved, general, RowDecimals);
    }

    /// <summary>
    ///     <see cref="IEurocode2Version.SecantModulus" /> is the governing expression — the one the edition
    ///     actually calls; its general template is <see cref="MaterialExprs.Ecm" />.
    /// </summary>
    private CodeDerivation EcmDerivation(ConcreteGrade derived, Pressure fck)
    {
        // The edition is fetched on every derivation rather than captured once, so the Ecm line
        // follows whichever edition is in force at that moment.
        return Derivation(_edition().SecantModulus(derived).Calc.Expr, MaterialExprs.Ecm(fck).Expr);
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
