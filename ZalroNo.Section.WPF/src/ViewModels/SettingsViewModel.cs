/*
 * Binds the Settings page to the shared state store and to the app-wide settings services.
 * Design-code and design-check values are read through slice binders over the store. Edits go back
 * through the design-code edit service inside the binder's Dispatch, or through editable binder
 * fields. Each choice pairs a catalogue of options with an observable of the current value and a
 * callback that writes the pick, while the annex and edition properties are recomputed from the
 * current annex and edition codes. Tolerances and preferences are seeded from their services, then
 * written back on each later change through subscriptions that Dispose releases.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Settings;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>ViewModel for the Settings page: design-code choices, check tolerances and app-wide
/// preferences.</summary>
public partial class SettingsViewModel : RoutableViewModelBase, IDisposable
{
    /// <summary>
    /// Holds only the write-back subscriptions made at the end of the constructor, so disposing it
    /// stops the page from pushing tolerance and preference changes to the services.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];
    private readonly IAppSettingsService _appSettings;
    private readonly IChart3DSettingsService _chart3D;
    private readonly IDesignCodeEditService _designCodeEditor;
    /// <summary>
    /// Binder over the store's DesignCode slice; the read-only fields below are projections of it,
    /// and every design-code edit on this page is wrapped in its Dispatch.
    /// </summary>
    private readonly ScalarSliceBinder<DesignCodeState> _designCodeBinder;
    private readonly ReadOnlyScalarField<string> _eurocodeVersionCode;
    private readonly ReadOnlyScalarField<string> _nationalAnnexCode;
    private readonly ReadOnlyScalarField<string> _nationalAnnexEditionCode;
    private readonly ReadOnlyScalarField<DesignLoadingAge> _designLoadingAge;
    private readonly ReadOnlyScalarField<bool> _isDesignLoadingAgeOffered;
    private readonly ScalarSliceBinder<DesignCheckSettingsState> _designCheckSettingsBinder;
    /// <summary>
    /// Editable fields from the check-settings binder; the properties' setters call Edit, which
    /// hands the new value to that binder.
    /// </summary>
    private readonly ScalarField<UlsLoadPath> _ulsFailureLoadPath;
    private readonly ScalarField<MinimumEccentricityMode> _minimumEccentricityMode;

    // ---- Design-code value (read off the design code the model presents from). ----

    public string EurocodeVersionCode => _eurocodeVersionCode.Value;

    public string NationalAnnexCode => _nationalAnnexCode.Value;

    public string NationalAnnexEditionCode => _nationalAnnexEditionCode.Value;

    public DesignLoadingAge DesignLoadingAge => _designLoadingAge.Value;

    /// <summary>
    /// Comes from the design code's ComputesOnAnEditionThatReadsTheDesignLoadingAge flag.
    /// </summary>
    public bool IsDesignLoadingAgeOffered => _isDesignLoadingAgeOffered.Value;

    // ---- Design-code choices (each a for-each over its catalogue). ----

    public SettingsChoice<string> EurocodeVersionChoice { get; }

    public SettingsChoice<string> NationalAnnexChoice { get; }

    public SettingsChoice<DesignLoadingAge> DesignLoadingAgeChoice { get; }

    /// <summary>
    /// True when the failure limit does not exceed the warning limit, for example warning 90 and
    /// failure 90.
    /// </summary>
    [ObservableAsProperty]
    private bool _isWarningBandUnreachable;

    /// <summary>
    /// Null whenever EarlyLoadings.Of finds nothing for the current state; otherwise the text
    /// produced for the early loading.
    /// </summary>
    [ObservableAsProperty]
    private string? _earlyLoadingWarning;

    /// <summary>
    /// Empty when the current annex is unknown, has no version catalogue, or has only one version.
    /// </summary>
    [ObservableAsProperty]
    private IReadOnlyList<NationalAnnexVersionOption> _nationalAnnexEditions = [];

    /// <summary>
    /// True exactly when the editions list is non-empty, that is, the annex records two or more
    /// versions.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasNationalAnnexEditions;

    [ObservableAsProperty]
    private string? _nationalAnnexReference;

    [ObservableAsProperty]
    private string? _nationalAnnexEditionsNote;

    /// <summary>
    /// Chosen by ResolveEdition from the current annex and saved edition code, so it can be null
    /// even when editions exist.
    /// </summary>
    [ObservableAsProperty]
    private NationalAnnexVersionOption? _selectedNationalAnnexEdition;

    /// <summary>
    /// Country name of the default annex, or null when the default annex code matches no catalogue
    /// entry.
    /// </summary>
    public string? DefaultAnnexDisclosure { get; }

    /// <summary>
    /// Despite its name, this is the standard reference of the default Eurocode version, or null if
    /// that code is not in the catalogue.
    /// </summary>
    public string? DefaultEditionDisclosure { get; }

    // ---- Computation-method settings (the central ApplicationState). ----

    public UlsLoadPath UlsFailureLoadPath
    {
        // The setter's Edit goes through the check-settings binder with immediate dispatch and a
        // SetUlsFailureLoadPath descriptor.
        get => _ulsFailureLoadPath.Value;
        set => _ulsFailureLoadPath.Edit(value);
    }

    public MinimumEccentricityMode MinimumEccentricityMode
    {
        get => _minimumEccentricityMode.Value;
        set => _minimumEccentricityMode.Edit(value);
    }

    public SettingsChoice<UlsLoadPath> UlsLoadPathChoice { get; }

    public SettingsChoice<MinimumEccentricityMode> MinimumEccentricityChoice { get; }

    // ---- App-wide preferences. ----

    public SettingsChoice<AppThemePreference> ThemeChoice { get; }

    public SettingsChoice<CoordinateConvention> AxisConventionChoice { get; }

    // ---- Check tolerances (view-local UI state). ----

    [Reactive] private double _utilizationWarningPercent;

    /// <summary>
    /// Both tolerances are held as percentages here; the services store them as fractions, so the
    /// values are multiplied by 100 on load and divided by 100 on write.
    /// </summary>
    [Reactive] private double _utilizationFailurePercent;

    /// <summary>
    /// Anchor passed in by the caller; null when the page is opened without one.
    /// </summary>
    public SettingsAnchor? Highlight { get; }

    /// <summary>
    /// Changes are also copied into the static ScrollWheelSettings flag.
    /// </summary>
    [Reactive] private bool _isScrollToChangeEnabled;

    [Reactive] private bool _areUndoRedoMessagesEnabled;

    /// <summary>Whether the strand-detailing check box is checked; the value is pushed to
    /// <see cref="IAppSettingsService"/> as <see cref="StrandDetailing.Checked"/> /
    /// <see cref="StrandDetailing.SuppliersPositions"/>.</summary>
    [Reactive] private bool _isStrandDetailingChecked;

    /// <summary>
    /// Sets the annex code and resets the edition to the new annex's default version code. That
    /// code is null when the annex is unknown or has no default, so a previously saved edition is
    /// dropped. The edit's label is the country name, falling back to the raw code.
    /// </summary>
    private void SelectNationalAnnex(string? countryCode) =>
        _designCodeBinder.Dispatch(() =>
            _designCodeEditor.Apply(
                EditDescriptors.SetNationalAnnex(AnnexFor(countryCode!)?.CountryName ?? countryCode),
                dc => dc with { NationalAnnexCode = countryCode, NationalAnnexVersionCode = AnnexFor(countryCode!)?.DefaultVersion?.VersionCode }));

    /// <summary>Selects one edition of the applicable annex — a version change, not an annex change: the
    /// annex content is unchanged, only the dated text/value set it is read from.</summary>
    public void SelectNationalAnnexEdition(NationalAnnexVersionOption edition)
    {
        // Picking the edition already in force records no edit.
        if (edition.VersionCode == NationalAnnexEditionCode) return;
        _designCodeBinder.Dispatch(() =>
            _designCodeEditor.Apply(
                EditDescriptors.SetNationalAnnexEdition(edition.DisplayName),
                dc => dc with { NationalAnnexVersionCode = edition.VersionCode }));
    }

    /// <summary>
    /// Searches every catalogue annex, coming-soon ones included, and returns null when no country
    /// code matches.
    /// </summary>
    private static NationalAnnexOption? AnnexFor(string countryCode) =>
        DesignCodeOptions.NationalAnnexes.FirstOrDefault(na => na.CountryCode == countryCode);

    /// <summary>The saved edition if the annex has it, else the annex's default edition — and null for an
    /// annex with no recorded version catalogue (so the ComboBox stays empty, as when no annex has a
    /// catalogue at all).</summary>
    private static NationalAnnexVersionOption? ResolveEdition(NationalAnnexOption? annex, string? savedEditionCode)
    {
        // Example: saved code "B" in versions A and B returns B; saved code "Z" falls back to the
        // annex default; an annex with null Versions gives null.
        var editions = annex?.Versions;
        if (editions is null) return null;
        return editions.FirstOrDefault(v => v.VersionCode == savedEditionCode) ?? annex!.DefaultVersion;
    }

    /// <summary>
    /// Releases only the write-back subscriptions; the ToProperty helpers are not added to that
    /// collection.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();

    /// <summary>
    /// Order matters here. The binder fields are assigned before the choices and derived properties
    /// that observe their properties. The initial tolerance and preference values are set before
    /// the Skip(1) subscriptions, so seeding them writes nothing back.
    /// </summary>
    public SettingsViewModel(
        IScreen hostScreen,
        IAppSettingsService appSettings,
        IDesignCodeEditService designCodeEditor,
        IDesignCodeDefaults designCodeDefaults,
        StateStore stateStore,
        IChart3DSettingsService chart3D,
        ICoordinateConventionSource convention,
        SettingsAnchor? highlight = null)
        : base(hostScreen, "settings")
    {
        Highlight = highlight;
        _appSettings = appSettings;
        _chart3D = chart3D;
        _designCodeEditor = designCodeEditor;
        // The slice is read with s.DesignCode and written back with WithDesignCode; each read-only
        // field below is registered under the name of the property that exposes it.
        _designCodeBinder = ScalarSliceBinder.For(stateStore, s => s.DesignCode, (s, dc) => s.WithDesignCode(dc), this);
        _eurocodeVersionCode = _designCodeBinder.ReadOnly(nameof(EurocodeVersionCode), dc => dc.EurocodeVersionCode);
        _nationalAnnexCode = _designCodeBinder.ReadOnly(nameof(NationalAnnexCode), dc => dc.NationalAnnexCode);
        _nationalAnnexEditionCode = _designCodeBinder.ReadOnly(nameof(NationalAnnexEditionCode), dc => dc.NationalAnnexVersionCode);
        _designLoadingAge = _designCodeBinder.ReadOnly(nameof(DesignLoadingAge), dc => dc.DesignLoadingAge);
        _isDesignLoadingAgeOffered = _designCodeBinder.ReadOnly(nameof(IsDesignLoadingAgeOffered), dc => dc.ComputesOnAnEditionThatReadsTheDesignLoadingAge);

        // A version that is not built yet is listed, but marked unavailable.
        EurocodeVersionChoice = new SettingsChoice<string>("Eurocode version", "",
            DesignCodeOptions.EurocodeVersions.Select(v => SettingsChoiceOptions.For(
                    v.VersionCode,
                    v.VersionCode,
                    v.IsComingSoon ? $"{v.StandardReference} is not available yet." : v.StandardReference,
                    v.VersionCode,
                    v.IsComingSoon ? UnavailableReason.NotBuiltYet : null)).ToList(),
            this.WhenAnyValue(x => x.EurocodeVersionCode),
            code => _designCodeBinder.Dispatch(() =>
                _designCodeEditor.Apply(
                    EditDescriptors.SetEurocodeVersion(code),
                    dc => dc with { EurocodeVersionCode = code })));

        // The choice is the per-country code the ComboBox binds; annexes marked as coming soon are not offered.
        NationalAnnexChoice = new SettingsChoice<string>("National annex", "",
            DesignCodeOptions.NationalAnnexes.Where(na => !na.IsComingSoon).Select(na =>
                SettingsChoiceOptions.For(na.CountryCode, na.CountryName, null, na.CountryCode)).ToList(),
            this.WhenAnyValue(x => x.NationalAnnexCode),
            SelectNationalAnnex);

        // Lists every DesignLoadingAge enum value, with its name and description taken from
        // DesignLoadingAgeCopy.
        DesignLoadingAgeChoice = new SettingsChoice<DesignLoadingAge>(DesignLoadingAgeCopy.SettingTitle, DesignLoadingAgeCopy.SettingDescription,
            ((DesignLoadingAge[])Enum.GetValues(typeof(DesignLoadingAge))).Select(age =>
                SettingsChoiceOptions.For(age, DesignLoadingAgeCopy.Name(age), DesignLoadingAgeCopy.Description(age), age.ToString())).ToList(),
            this.WhenAnyValue(x => x.DesignLoadingAge),
            age => _designCodeBinder.Dispatch(() =>
                _designCodeEditor.Apply(
                    EditDescriptors.SetDesignLoadingAge(age),
                    dc => dc with { DesignLoadingAge = age })));

        // Recomputed from the whole state on every store emission, not only from the design-code
        // slice.
        _earlyLoadingWarningHelper = stateStore.State.Select(EarlyLoadings.Of)
            .Select(early => early is null ? null : DesignLoadingAgeCopy.EarlyLoading(early))
            .ToProperty(this, nameof(EarlyLoadingWarning));

        // The annex and edition that apply by default.
        DefaultAnnexDisclosure = AnnexFor(designCodeDefaults.Current.NationalAnnexCode)?.CountryName;
        // Looks up the default Eurocode version code in the version catalogue, not an annex
        // edition.
        DefaultEditionDisclosure = DesignCodeOptions.EurocodeVersions
            .FirstOrDefault(v => v.VersionCode == designCodeDefaults.Current.EurocodeVersionCode)?.StandardReference;

        // An annex with at most one recorded edition offers no edition choice.
        var annexCode = this.WhenAnyValue(x => x.NationalAnnexCode);
        // Example: an annex with one version, or no catalogue, yields an empty array, which hides
        // the edition choice; an annex with three versions yields all three.
        var editions = annexCode.Select(code =>
        {
            var versions = AnnexFor(code)?.Versions;
            return versions is null || versions.Count <= 1 ? Array.Empty<NationalAnnexVersionOption>() : versions;
        });
        _nationalAnnexEditionsHelper = editions.ToProperty(this, nameof(NationalAnnexEditions));
        _hasNationalAnnexEditionsHelper = editions.Select(e => e.Count > 0).ToProperty(this, nameof(HasNationalAnnexEditions));
        // Re-resolved whenever either the annex code or the edition code changes.
        _selectedNationalAnnexEditionHelper = this.WhenAnyValue(x => x.NationalAnnexCode, x => x.NationalAnnexEditionCode,
                (code, edition) => ResolveEdition(AnnexFor(code), edition))
            .ToProperty(this, nameof(SelectedNationalAnnexEdition));
        // Null when the annex is unknown; otherwise the annex's reference for the current edition
        // code.
        _nationalAnnexReferenceHelper = this.WhenAnyValue(x => x.NationalAnnexCode, x => x.NationalAnnexEditionCode,
                (code, edition) => AnnexFor(code)?.ReferenceIn(edition))
            .ToProperty(this, nameof(NationalAnnexReference));
        // Depends only on the annex code, so an edition change leaves it unchanged.
        _nationalAnnexEditionsNoteHelper = annexCode.Select(code => AnnexFor(code)?.EditionsNote)
            .ToProperty(this, nameof(NationalAnnexEditionsNote));

        // Slice written back with a record copy that replaces only DesignCheckSettings.
        _designCheckSettingsBinder = ScalarSliceBinder.For(stateStore, s => s.DesignCheckSettings, (s, d) => s with { DesignCheckSettings = d }, this);
        // The descriptor ignores the old value and names only the new path; immediate dispatch
        // means each set becomes an edit straight away.
        _ulsFailureLoadPath = _designCheckSettingsBinder.Value<UlsLoadPath>(nameof(UlsFailureLoadPath),
            (_, to) => EditDescriptors.SetUlsFailureLoadPath(to), DispatchMode.Immediate,
            d => d.UlsFailureLoadPath,
            (d, v) => d with { UlsFailureLoadPath = v });
        // This edit is labelled with the new mode's display name rather than the enum value.
        _minimumEccentricityMode = _designCheckSettingsBinder.Value<MinimumEccentricityMode>(nameof(MinimumEccentricityMode),
            (_, to) => EditDescriptors.SetMinimumEccentricityMode(MinimumEccentricityCopy.Name(to)), DispatchMode.Immediate,
            d => d.MinimumEccentricityMode,
            (d, v) => d with { MinimumEccentricityMode = v });

        // Lists every UlsLoadPath value, each keyed by UlsLoadPathCopy.Rail.Key; picking one goes
        // through the property setter and so through the binder.
        UlsLoadPathChoice = new SettingsChoice<UlsLoadPath>(UlsLoadPathCopy.SettingTitle, UlsLoadPathCopy.SettingDescription,
            ((UlsLoadPath[])Enum.GetValues(typeof(UlsLoadPath))).Select(p =>
                SettingsChoiceOptions.For(p, UlsLoadPathCopy.Name(p), UlsLoadPathCopy.PathDescription(p), UlsLoadPathCopy.Rail.Key(p))).ToList(),
            this.WhenAnyValue(x => x.UlsFailureLoadPath),
            path => UlsFailureLoadPath = path);

        // The options come from MinimumEccentricityCopy.Options, not from the full enum, so only
        // listed modes can be picked.
        MinimumEccentricityChoice = new SettingsChoice<MinimumEccentricityMode>(MinimumEccentricityCopy.SettingTitle, MinimumEccentricityCopy.SettingDescription,
            MinimumEccentricityCopy.Options.Select(o =>
                SettingsChoiceOptions.For(o.Value, o.Name, o.ModeDescription, o.Value.ToString())).ToList(),
            this.WhenAnyValue(x => x.MinimumEccentricityMode),
            mode => MinimumEccentricityMode = mode);

        // The warning band is unreachable when the failure limit is not above the warning limit.
        _isWarningBandUnreachableHelper = this.WhenAnyValue(x => x.UtilizationWarningPercent, x => x.UtilizationFailurePercent,
                (warning, failure) => failure <= warning)
            .ToProperty(this, nameof(IsWarningBandUnreachable));

        // The current theme is re-read from the service each time Changed fires, whatever that
        // notification carries.
        ThemeChoice = new SettingsChoice<AppThemePreference>("Theme", "",
            ((AppThemePreference[])Enum.GetValues(typeof(AppThemePreference))).Select(t =>
                SettingsChoiceOptions.For(t, t.ToString(), null, t.ToString())).ToList(),
            appSettings.Changed.Select(_ => appSettings.Theme),
            appSettings.SetTheme);

        // Changing the convention updates the axis labels as well.
        AxisConventionChoice = new SettingsChoice<CoordinateConvention>("Axis names", "",
            ((CoordinateConvention[])Enum.GetValues(typeof(CoordinateConvention))).Select(c =>
                SettingsChoiceOptions.For(c, c.ToString(), null, c.ToString())).ToList(),
            convention.ConventionChanged,
            value => { convention.SetConvention(value); AxisLabels.SetConvention(value); });

        // The page opens on the settings in force; the Skip(1)s below keep these from being written back.
        UtilizationWarningPercent = chart3D.WarningThreshold * 100;
        // Example: a stored fraction of 0.9 shows as 90.
        UtilizationFailurePercent = chart3D.FailureThreshold * 100;
        IsScrollToChangeEnabled = appSettings.ScrollToChangeEnabled;
        AreUndoRedoMessagesEnabled = appSettings.UndoRedoMessagesEnabled;
        // True only for the Checked variant; any other StrandDetailing value shows as unchecked.
        IsStrandDetailingChecked = appSettings.StrandDetailing is StrandDetailing.Checked;

        // WhenAnyValue emits the current pair on subscribe, and Skip(1) drops it. After that, any
        // change to either value sends both, e.g. 85 and 100 become 0.85 and 1.0.
        this.WhenAnyValue(x => x.UtilizationWarningPercent, x => x.UtilizationFailurePercent)
            .Skip(1)
            .Subscribe(((double warning, double failure) pair) => _chart3D.SetThresholds(pair.warning / 100, pair.failure / 100))
            .DisposeWith(_subscriptions);

        // Persists through the service and also sets the static ScrollWheelSettings flag, so both
        // change together.
        this.WhenAnyValue(x => x.IsScrollToChangeEnabled)
            .Skip(1)
            .Subscribe(enabled => { _appSettings.SetScrollToChangeEnabled(enabled); ZalroNo.UI.Behaviors.ScrollWheelSettings.IsScrollToChangeEnabled = enabled; })
            .DisposeWith(_subscriptions);

        // Persists each later toggle; the first emission is skipped for the same reason as above.
        this.WhenAnyValue(x => x.AreUndoRedoMessagesEnabled)
            .Skip(1)
            .Subscribe(enabled => _appSettings.SetUndoRedoMessagesEnabled(enabled))
            .DisposeWith(_subscriptions);

        // Maps the bool onto the two variants: checked gives Checked, unchecked gives
        // SuppliersPositions.
        this.WhenAnyValue(x => x.IsStrandDetailingChecked)
            .Skip(1)
            .Subscribe(isChecked => _appSettings.SetStrandDetailing(isChecked ? new StrandDetailing.Checked() : new StrandDetailing.SuppliersPositions()))
            .DisposeWith(_subscriptions);
    }
}
