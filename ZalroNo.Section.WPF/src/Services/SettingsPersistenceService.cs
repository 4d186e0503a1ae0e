using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Sustainability;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects;
using ZalroNo.UI.Behaviors;

namespace ZalroNo.Section.WPF.Services;

/// <summary>Persists the app's settings across launches as one JSON document in
/// %LocalAppData%\ZalroNo\Section\settings.json. Load seeds the services before the UI
/// is built; <see cref="LoadAndWire"/> also writes every change back, throttled so a burst
/// of changes reaches the disk once.</summary>
public sealed class SettingsPersistenceService : IDisposable
{
    private static readonly string SettingsFolder =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo", "Section");
    internal static readonly string SettingsFile = Path.Combine(SettingsFolder, "settings.json");

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        RespectNullableAnnotations = true,
        // Enums are written by name: a settings file edited by hand reads "Dark" where a
        // number would need a table at hand.
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// The property initializers are what a key missing from the file reads as, and what a fresh
    /// install starts with when no file exists.
    /// </summary>
    internal sealed class AppSettingsDto
    {
        public double UtilizationWarningThreshold { get; set; } = 0.85;

        public double UtilizationFailureThreshold { get; set; } = 1.0;
        public int ThemePreference { get; set; }

        public string NationalAnnexCode { get; set; } = "eu";

        /// <summary>The Eurocode 2 edition; an edition this build does not know falls back
        /// to the default edition.</summary>
        public string EurocodeVersionCode { get; set; } = "2004";

        /// <summary>The National Annex's edition.</summary>
        public string? NationalAnnexVersionCode { get; set; }

        /// <summary>The Swedish Annex's factors are per safety class; bare means SK3,
        /// the class this app checked members at before the class was a choice.</summary>
        public string SafetyClassCode { get; set; } = "SK3";

        /// <summary>New files use the Swedish Annex: <c>false</c> converts every
        /// settings file read once (the Precast era's convention), after which the choice
        /// is the user's.</summary>
        public bool NewFilesMovedToSwedishAnnex { get; set; }
        public int CoordinateConvention { get; set; }

        public bool ScrollToChangeEnabled { get; set; }

        public WindowStateSettings? WindowState { get; set; }

        /// <summary>A bare dto's precast window opens where the tool decides.</summary>
        public WindowStateSettings? PrecastWindowState { get; set; }

        public string? LastSeenVersion { get; set; }
        public bool HasCompletedFirstRun { get; set; }

        public bool StrandDetailingChecked { get; set; } = true;
        public bool PrecastExampleNoticeClosed { get; set; }

        public bool UndoRedoMessagesEnabled { get; set; } = true;
        public bool PrecastStarterLeft { get; set; }
        public bool PrecastStageInputsFolded { get; set; }

        public bool TrialStartedShown { get; set; }

        public string? GeminiApiKey { get; set; }

        public QuickPatternSettings? QuickPatterns { get; set; }
        public ReinforcementViewSettings? ReinforcementView { get; set; }
        public DesignForcesViewSettings? DesignForcesView { get; set; }
        public ResultsViewSettings? ResultsView { get; set; }
        public MeshFieldViewSettings? MeshFieldView { get; set; }

        public int DesignObjective { get; set; }
        /// <summary>
        /// Empty means the file predates objective keys, so ReadRankBy falls back to the integer
        /// DesignObjective.
        /// </summary>
        public string DesignObjectiveKind { get; set; } = "";
        public string DesignObjectiveAgainstKind { get; set; } = "";
        public bool DesignVaryLongitudinal { get; set; } = true;
        public bool DesignVaryStirrups { get; set; } = true;
        public string DesignAlgorithmKind { get; set; } = "";
        public bool DesignCostSeedNoteDismissed { get; set; }

        public string? DesignSteelCostKind { get; set; }
        /// <summary>
        /// 12 is the old seeded steel price; BuildCriteriaPreferences treats a stored 12 with no
        /// kind as the seed.
        /// </summary>
        public double? DesignSteelCostPerKg { get; set; } = 12;
        public string DesignSteelCo2Kind { get; set; } = "Boverket";
        public int DesignSteelQuality { get; set; } = 1;
        public double? DesignCustomSteelCo2 { get; set; }

        public string? DesignConcreteCostKind { get; set; }
        /// <summary>
        /// 1500 is the old seeded concrete price; ReadConcreteRateSeed treats a stored 1500 with no
        /// kind as the seed.
        /// </summary>
        public double DesignConcreteCostPerM3 { get; set; } = 1500;
        public string DesignConcreteCo2Kind { get; set; } = "Boverket";
        public int DesignBoverketColumn { get; set; } = 1;
        public double DesignCustomConcreteCo2 { get; set; }
    }

    private readonly IAppSettingsService _appSettings;
    private readonly IDesignCodeDefaults _designCode;
    private readonly IDesignCriteriaDefaults _designCriteria;
    private readonly IChart3DSettingsService _chart3D;
    private readonly ICoordinateConventionSource _convention;
    private IDisposable? _saveSubscription;

    /// <param name="appSettings">Theme, panel views, window geometry, Gemini key.</param>
    /// <param name="designCode">National Annex, Eurocode edition and safety class.</param>
    public SettingsPersistenceService(
        IAppSettingsService appSettings,
        IDesignCodeDefaults designCode,
        IDesignCriteriaDefaults designCriteria,
        IChart3DSettingsService chart3D,
        ICoordinateConventionSource convention)
    {
        _appSettings = appSettings;
        _designCode = designCode;
        _designCriteria = designCriteria;
        _chart3D = chart3D;
        _convention = convention;
    }

    /// <summary>Seeds every service from disk. Call before the main window is constructed —
    /// consumers that read a setting only in their constructor see only values seeded
    /// before their first use.</summary>
    public void Load() => SeedServices(LoadDto());

    /// <summary>Seeds the services and starts writing changes back to the settings file.</summary>
    public void LoadAndWire()
    {
        var dto = LoadDto();
        SeedServices(dto);

        // The fifth source's element type differs, so it is mapped to Unit before merging.
        // Throttle saves 100 ms after the last change in a burst, so ten edits inside 100 ms of
        // each other write the file once. Save then runs on the scheduler's thread rather than on
        // the thread that raised the change.
        _saveSubscription = Observable.Merge(
                _appSettings.Changed,
                _designCode.Changed,
                _designCriteria.Changed,
                _chart3D.Changed,
                _convention.ConventionChanged.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(100))
            .Subscribe(_ => Save());
    }

    /// <summary>
    /// Disposing drops any save still waiting out its 100 ms.
    /// </summary>
    public void Dispose() => _saveSubscription?.Dispose();

    private static AppSettingsDto LoadDto()
    {
        try
        {
            // A missing file is the normal first launch and gives defaults without a warning.
            return File.Exists(SettingsFile)
                ? ReadDto(File.ReadAllText(SettingsFile))
                : new AppSettingsDto();
        }
        catch (Exception ex)
        {
            // Read errors and JSON errors both land here, and the whole file is replaced by
            // defaults, not just the bad key.
            Serilog.Log.Warning(ex, "Failed to load settings, using defaults");
            return new AppSettingsDto();
        }
    }

    /// <summary>A file that does not deserialize throws here, and <see cref="LoadDto"/> reads
    /// the whole file as defaults.</summary>
    internal static AppSettingsDto ReadDto(string json)
        => JsonSerializer.Deserialize<AppSettingsDto>(json, JsonOptions) ?? new AppSettingsDto();

    internal static string WriteDto(AppSettingsDto dto)
        => JsonSerializer.Serialize(dto, JsonOptions);

    /// <summary>The file's annex edition, kept when the annex factory can build it — an
    /// edition it cannot build is recorded as unreadable and that annex's own default
    /// edition takes its place.</summary>
    private string ReadAnnexEditionCode(string annexCode, string persisted)
    {
        try
        {
            // The built annex is discarded. The call only tests whether this annex and edition
            // pair can be built.
            ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnexFactory.Create(annexCode, persisted);
            return persisted;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            Serilog.Log.Warning(ex, "Unknown edition {EditionCode} of the {AnnexCode} National Annex in settings, using its default edition", persisted, annexCode);
            _designCode.RecordUnreadableAnnexEdition(persisted);
            return DesignCodeOptions.NationalAnnexes.First(na => na.CountryCode == annexCode)
                .DefaultVersion?.VersionCode;
        }
    }

    /// <summary>The file's National Annex in canonical form when this build knows it — an
    /// unknown code is recorded as unreadable and leaves the current design code standing.</summary>
    private string? ReadAnnexCode(string? persisted)
    {
        // An empty code keeps the annex already in the service.
        if (string.IsNullOrEmpty(persisted)) return _designCode.Current.NationalAnnexCode;
        try { return DomainObjects.NationalAnnexCodes.Canonical(persisted); }
        catch (ArgumentOutOfRangeException exception)
        {
            Serilog.Log.Warning(exception, "Unknown National Annex code {AnnexCode} in settings, using the default design code", persisted);
            _designCode.RecordUnreadableAnnex(persisted);
            // Null tells SeedServices to skip the whole design-code update, including the edition
            // and safety class.
            return null;
        }
    }

    private string ReadEditionCode(string? persisted)
    {
        // An empty edition keeps the current one, but an unknown edition falls to the empty
        // state's edition, not the current one.
        if (string.IsNullOrEmpty(persisted)) return _designCode.Current.EurocodeVersionCode;
        try { return ZalroNo.Section.DesignCodes.Eurocode2.Versions.Eurocode2EditionCode.Parse(persisted).Code; }
        catch (ArgumentOutOfRangeException ex)
        {
            Serilog.Log.Warning(ex, "Unknown Eurocode edition code {EditionCode} in settings, using the default edition", persisted);
            _designCode.RecordUnreadableEdition(persisted);
            return DesignCodeState.Empty.EurocodeVersionCode;
        }
    }

    /// <summary>
    /// Example: a file with the flag false, annex "EU" (any case) and no annex edition is moved to
    /// the new-project basis. A file with annex "se", or with any annex edition set, keeps its own.
    /// Snapshot always writes the flag as true, so this move happens at most once per saved file.
    /// </summary>
    private static (string AnnexCode, string? EditionCode) NewFilesDesignBasis(AppSettingsDto dto)
        // The Precast era's convention, once, at the load that set it aside. A variant
        // chosen since then, and one chosen before the flag existed, both stand.
        => dto.NewFilesMovedToSwedishAnnex
            || !string.Equals(dto.NationalAnnexCode, "eu", StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrEmpty(dto.NationalAnnexVersionCode)
                ? (dto.NationalAnnexCode, dto.NationalAnnexVersionCode)
                : (ZalroNo.Section.Core.PrecastElement.PrecastDesignBasis.NewProject.NationalAnnexCode,
                   ZalroNo.Section.Core.PrecastElement.PrecastDesignBasis.NewProject.NationalAnnexVersionCode);


    internal void SeedServices(AppSettingsDto dto)
    {
        // An undefined theme number keeps the service's current theme rather than throwing.
        if (Enum.IsDefined(typeof(AppThemePreference), dto.ThemePreference))
            _appSettings.SetTheme((AppThemePreference)dto.ThemePreference);
        if (dto.QuickPatterns is { } qp) _appSettings.SetQuickPatterns(qp);
        if (dto.ReinforcementView is { } rv) _appSettings.SetReinforcementView(rv);
        if (dto.DesignForcesView is { } dv) _appSettings.SetDesignForcesView(dv);
        if (dto.ResultsView is { } rs) _appSettings.SetResultsView(rs);
        if (dto.MeshFieldView is { } mv) _appSettings.SetMeshFieldView(mv);

        // An older window state remembered a collapsed sidebar; it carries over as a rail
        // folded by choice, and the old flag is cleared.
        if (dto.WindowState is { } ws)
            _appSettings.SetWindowState(ws with
            {
                RailFoldedByChoice = ws.RailFoldedByChoice
                    ?? (ws.SidebarCollapsed == true ? true : null),
                SidebarCollapsed = null,
            });
        if (dto.PrecastWindowState is { } pws) _appSettings.SetPrecastWindowState(pws);

        // These are set unconditionally, so a key missing from the file overwrites the service
        // with the dto default.
        _appSettings.SetLastSeenVersion(dto.LastSeenVersion);
        _appSettings.SetScrollToChangeEnabled(dto.ScrollToChangeEnabled);
        _appSettings.SetUndoRedoMessagesEnabled(dto.UndoRedoMessagesEnabled);
        _appSettings.SetStrandDetailing(dto.StrandDetailingChecked
            ? new StrandDetailing.Checked() : new StrandDetailing.SuppliersPositions());
        _appSettings.SetGeminiApiKey(dto.GeminiApiKey);
        _appSettings.SetHasCompletedFirstRun(dto.HasCompletedFirstRun);
        _appSettings.SetPrecastExampleNoticeClosed(dto.PrecastExampleNoticeClosed);
        _appSettings.SetPrecastStarterLeft(dto.PrecastStarterLeft);
        _appSettings.SetPrecastStageInputsFolded(dto.PrecastStageInputsFolded);
        _appSettings.SetTrialStartedShown(dto.TrialStartedShown);

        // Scroll-to-change behaviours read a static rather than the service, so it is
        // seeded here too.
        ScrollWheelSettings.IsScrollToChangeEnabled = dto.ScrollToChangeEnabled;

        // New files start on the new-project design basis unless the file already moved or
        // names its own annex; an unknown annex code leaves the current design code standing.
        var newFilesBasis = NewFilesDesignBasis(dto);
        // The annex comes from the new-files basis, not straight from the file, so the one-time
        // move applies here.
        var annexCode = ReadAnnexCode(newFilesBasis.AnnexCode);
        if (annexCode is not null)
            _designCode.Remember(_designCode.Current with
            {
                NationalAnnexCode = annexCode,
                EurocodeVersionCode = ReadEditionCode(dto.EurocodeVersionCode),
                NationalAnnexVersionCode = ReadAnnexEditionCode(annexCode, newFilesBasis.EditionCode),
                SafetyClassCode = string.IsNullOrEmpty(dto.SafetyClassCode)
                    ? _designCode.Current.SafetyClassCode
                    : dto.SafetyClassCode,
            });
        DesignCriteriaPreferences prefs;
        try
        {
            // Preferences are built in full before Remember, so a file that fails to build is
            // never partly applied.
            prefs = BuildCriteriaPreferences(dto);
            _designCriteria.Remember(prefs);
            // A file that still names a trade-off has it dropped; the counter records the
            // objective it falls back to.
            if (!string.IsNullOrEmpty(dto.DesignObjectiveAgainstKind))
                _designCriteria.RecordRetiredTradeOff(prefs.RankBy);
        }
        catch (Exception exception)
        {
            // A settings.json that does not read as written opens on the defaults rather than
            // crashing the window — the rule the whole file follows — and leaves a trace.
            Serilog.Log.Warning(exception,
                "Unreadable persisted design objective {ObjectiveKind}; opening on default criteria",
                dto.DesignObjectiveKind);
            _designCriteria.Remember(DesignCriteriaPreferences.Default);
            _designCriteria.RecordUnreadableObjective(dto.DesignObjectiveKind);
        }
        // A file naming a search method other than the genetic search has that method
        // recorded as retired.
        if (!string.IsNullOrWhiteSpace(dto.DesignAlgorithmKind)
            && dto.DesignAlgorithmKind != GeneticAlgorithm.Default.Key)
            _designCriteria.RecordRetiredSearchMethod(dto.DesignAlgorithmKind);
        // Concrete rates are seeded whether or not the criteria above were readable.
        _designCriteria.SeedConcreteRatesBeforeTheRateTable(ReadConcreteRateSeed(dto));

        // An out-of-range value (a settings file hand-edited or corrupted) keeps the
        // fallback.
        var w = dto.UtilizationWarningThreshold is >= 0 and <= 2
            ? dto.UtilizationWarningThreshold : 0.85;
        var f = dto.UtilizationFailureThreshold is >= 0 and <= 3
            ? dto.UtilizationFailureThreshold : 1.0;
        _chart3D.SetThresholds(w, f);
        // An undefined convention number leaves the service's convention as it was.
        if (Enum.IsDefined(typeof(CoordinateConvention), dto.CoordinateConvention))
            _convention.SetConvention((CoordinateConvention)dto.CoordinateConvention);
    }

    /// <summary>Writes the current state to the settings file; a failure is logged, not
    /// thrown.</summary>
    private void Save()
    {
        try
        {
            // This is needed on the first save, and does nothing when the folder already exists.
            Directory.CreateDirectory(SettingsFolder);
            // The whole file is replaced each time, so only keys present in the dto survive a
            // save.
            File.WriteAllText(SettingsFile, WriteDto(Snapshot()));
        }
        catch (Exception ex)
        {
            // The save is skipped, and the next change tries again with a fresh snapshot.
            Serilog.Log.Warning(ex, "Failed to save settings");
        }
    }

    /// <summary>Reads the live service state — the one place the on-disk settings are
    /// written from.</summary>
    internal AppSettingsDto Snapshot()
    {
        // Criteria and concrete fields are left at their defaults here and filled in after the
        // initializer.
        var dto = new AppSettingsDto
        {
            ThemePreference = (int)_appSettings.Theme,
            CoordinateConvention = (int)_convention.Current,
            UtilizationWarningThreshold = _chart3D.WarningThreshold,
            UtilizationFailureThreshold = _chart3D.FailureThreshold,
            QuickPatterns = _appSettings.QuickPatterns,
            ReinforcementView = _appSettings.ReinforcementView,
            DesignForcesView = _appSettings.DesignForcesView,
            ResultsView = _appSettings.ResultsView,
            MeshFieldView = _appSettings.MeshFieldView,
            WindowState = _appSettings.WindowState,
            PrecastWindowState = _appSettings.PrecastWindowState,
            LastSeenVersion = _appSettings.LastSeenVersion,
            HasCompletedFirstRun = _appSettings.HasCompletedFirstRun,
            PrecastExampleNoticeClosed = _appSettings.PrecastExampleNoticeClosed,
            PrecastStarterLeft = _appSettings.PrecastStarterLeft,
            PrecastStageInputsFolded = _appSettings.PrecastStageInputsFolded,
            TrialStartedShown = _appSettings.TrialStartedShown,
            NationalAnnexCode = _designCode.Current.NationalAnnexCode,
            EurocodeVersionCode = _designCode.Current.EurocodeVersionCode,
            NationalAnnexVersionCode = _designCode.Current.NationalAnnexVersionCode,
            SafetyClassCode = _designCode.Current.SafetyClassCode,
            NewFilesMovedToSwedishAnnex = true,
            ScrollToChangeEnabled = _appSettings.ScrollToChangeEnabled,
            UndoRedoMessagesEnabled = _appSettings.UndoRedoMessagesEnabled,
            StrandDetailingChecked = _appSettings.StrandDetailing switch
            {
                StrandDetailing.Checked => true,
                StrandDetailing.SuppliersPositions => false,
            },
            GeminiApiKey = _appSettings.GeminiApiKey,
        };
        WriteCriteriaPreferences(dto, _designCriteria.Current);
        WriteConcreteRateSeed(dto, _designCriteria.ConcreteRatesBeforeTheRateTable);
        return dto;
    }

    /// <summary>The one place a settings file becomes design criteria.</summary>
    internal static DesignCriteriaPreferences BuildCriteriaPreferences(AppSettingsDto dto) => new()
    {
        RankBy = ReadRankBy(dto),
        LongitudinalBars = dto.DesignVaryLongitudinal
            ? new AxisRestriction.Free() : new AxisRestriction.Fixed(),
        Stirrups = dto.DesignVaryStirrups
            ? new AxisRestriction.Free() : new AxisRestriction.Fixed(),
        // The section's width and height are held fixed.
        SectionWidth = new GeometryAxisRestriction.Fixed(),
        SectionHeight = new GeometryAxisRestriction.Fixed(),
        SteelCo2Source = ReadSteelCo2Source(dto),
        SteelCostSource = dto.DesignSteelCostKind switch
        {
            "Custom" => SteelCostSource.Entered(dto.DesignSteelCostPerKg),
            "Seeded" => SteelCostSource.Default,
            // A missing kind reads as the seed when the stored price is the old seed (12);
            // any other price reads as entered.
            _ => dto.DesignSteelCostPerKg is 12 ? SteelCostSource.Default : SteelCostSource.Entered(dto.DesignSteelCostPerKg),
        },
        CostSeedNoteDismissed = dto.DesignCostSeedNoteDismissed,
    };
    /// <summary>
    /// A stored objective key wins over the legacy integer: 1 is cost, 2 is steel mass, and
    /// anything else, including 0, is CO2.
    /// </summary>
    private static DesignObjective ReadRankBy(AppSettingsDto dto) => string.IsNullOrEmpty(dto.DesignObjectiveKind)
        ? dto.DesignObjective switch
        {
            1 => DesignObjective.MinimumCost,
            2 => DesignObjective.MinimumSteelMass,
            // Any other legacy value reads as minimum CO2.
            _ => DesignObjective.MinimumCo2,
        }
        : DesignObjective.FromKey(dto.DesignObjectiveKind);

    /// <summary>
    /// Any kind other than exactly "Custom", including empty, reads as Boverket. An undefined
    /// quality number reads as Normal.
    /// </summary>
    private static SteelCo2Source ReadSteelCo2Source(AppSettingsDto dto) =>
        dto.DesignSteelCo2Kind == "Custom"
            ? SteelCo2Source.Entered(dto.DesignCustomSteelCo2)
            : new SteelCo2Source.Boverket(
                EnumOrDefault(dto.DesignSteelQuality, BoverketSteelQuality.Typical));

    /// <summary>The concrete rates remembered from before the priced rate tables: CO₂ from
    /// the Boverket table unless custom, cost from the seed unless custom.</summary>
    internal static ConcreteRateSeed ReadConcreteRateSeed(AppSettingsDto dto)
    {
        var co2 = ReadConcreteCo2Source(dto);

        var cost =
            dto.DesignConcreteCostKind switch
            {
                "Custom" => new ConcreteCostSource.Custom(dto.DesignConcreteCostPerM3),
                "Seeded" => ConcreteCostSource.Default,
                // A missing kind reads as the seed when the stored price is the old default
                // (1500); any other price reads as custom.
                _ => dto.DesignConcreteCostPerM3 == 1500 ? ConcreteCostSource.Default : new ConcreteCostSource.Custom(dto.DesignConcreteCostPerM3),
            };

        return new ConcreteRateSeed(co2, cost);
    }

    /// <summary>
    /// As with steel, anything other than exactly "Custom" reads as Boverket. An undefined column
    /// reads as Normal.
    /// </summary>
    private static ConcreteCo2Source ReadConcreteCo2Source(AppSettingsDto dto) =>
        dto.DesignConcreteCo2Kind == "Custom"
            ? new ConcreteCo2Source.Custom(dto.DesignCustomConcreteCo2)
            : new ConcreteCo2Source.Boverket(
                EnumOrDefault(dto.DesignBoverketColumn, BoverketConcreteColumn.Typical));

    /// <summary>Every shape <see cref="ReadConcreteRateSeed"/> reads comes back verbatim, so a
    /// session that never touches a concrete field re-saves what it read.</summary>
    internal static void WriteConcreteRateSeed(AppSettingsDto dto, ConcreteRateSeed seed)
    {
        // A cost subtype not listed leaves the kind null and the price at 1500, which reads back
        // as the seed.
        switch (seed.Cost)
        {
            case ConcreteCostSource.Seeded:
                dto.DesignConcreteCostKind = "Seeded";
                break; // the cost's own value is irrelevant — the seed is read again
            case ConcreteCostSource.Custom custom:
                dto.DesignConcreteCostKind = "Custom";
                dto.DesignConcreteCostPerM3 = custom.CostPerM3;
                break;
        }

        switch (seed.Co2)
        {
            case ConcreteCo2Source.Boverket boverket:
                dto.DesignConcreteCo2Kind = "Boverket";
                dto.DesignBoverketColumn = (int)boverket.Column;
                break;
            case ConcreteCo2Source.Custom concreteCo2:
                dto.DesignConcreteCo2Kind = "Custom";
                dto.DesignCustomConcreteCo2 = concreteCo2.Co2PerM3;
                break;
        }
    }

    internal static void WriteCriteriaPreferences(AppSettingsDto dto, DesignCriteriaPreferences prefs)
    {
        // FromKey reads this key back in ReadRankBy, so the two must stay in step.
        dto.DesignObjectiveKind = prefs.RankBy.Key;
        // Written empty: a trade-off is no longer persisted.
        dto.DesignObjectiveAgainstKind = "";
        // Only Free is written as true; any other restriction is written as fixed.
        dto.DesignVaryLongitudinal = prefs.LongitudinalBars is AxisRestriction.Free;
        dto.DesignVaryStirrups = prefs.Stirrups is AxisRestriction.Free;
        dto.DesignAlgorithmKind = ""; // the default algorithm is the absent value
        dto.DesignCostSeedNoteDismissed = prefs.CostSeedNoteDismissed;

        switch (prefs.SteelCostSource)
        {
            case SteelCostSource.Seeded:
                dto.DesignSteelCostKind = "Seeded";
                break; // the dto's value is irrelevant — the seed is read again
            case SteelCostSource.Custom custom:
                dto.DesignSteelCostKind = "Custom";
                dto.DesignSteelCostPerKg = custom.CostPerKg;
                break;
            // "Custom" with a null price is how a custom cost not yet entered round-trips through
            // Entered(null).
            case SteelCostSource.CustomNotEntered:
                dto.DesignSteelCostKind = "Custom";
                dto.DesignSteelCostPerKg = null;
                break;
        }

        switch (prefs.SteelCo2Source)
        {
            case SteelCo2Source.Boverket boverket:
                dto.DesignSteelCo2Kind = "Boverket";
                dto.DesignSteelQuality = (int)boverket.Quality;
                break;
            case SteelCo2Source.Custom custom:
                dto.DesignSteelCo2Kind = "Custom";
                dto.DesignCustomSteelCo2 = custom.Co2PerKg;
                break;
            // "Custom" with a null CO2 value marks a custom rate the user has not entered yet.
            case SteelCo2Source.CustomNotEntered:
                dto.DesignSteelCo2Kind = "Custom";
                dto.DesignCustomSteelCo2 = null;
                break;
        }
    }

    /// <summary>Out of range falls back rather than throwing (a settings file hand-edited or
    /// written by a newer build must not crash the window).</summary>
    private static TEnum EnumOrDefault<TEnum>(int value, TEnum fallback) where TEnum : struct, Enum
        => (Enum.IsDefined(typeof(TEnum), value) ? (TEnum)(object)value : fallback);
}
