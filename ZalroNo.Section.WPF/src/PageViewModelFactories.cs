using System.Reactive.Concurrency;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.ViewModels.Geometry;
using ZalroNo.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ConcreteViewModel = ZalroNo.Section.Core.ViewModels.Materials.ConcreteViewModel;
using ReportViewModel = ZalroNo.Section.Core.ViewModels.ReportViewModel;
using SteelViewModel = ZalroNo.Section.Core.ViewModels.Materials.SteelViewModel;


namespace ZalroNo.Section.WPF;

/// <summary>
/// "Func[IScreen, ...]" DI registrations for the navigation ViewModels. Each factory resolves its 
/// ctor dependencies through the provider and binds the routing IScreen supplied by the caller.
/// </summary>
internal static class PageViewModelFactories
{
    /// <summary>
    /// Each registration is a singleton delegate, but every call to it builds a new page view model
    /// bound to the IScreen it is given. So two hosts never share one page instance. Services are
    /// resolved through the captured provider at call time, not here. A missing registration
    /// therefore throws InvalidOperationException from GetRequiredService only when that page is
    /// first opened. Because the delegates are singletons, the captured provider is the root one,
    /// so any scoped service resolved through it comes from the root scope. Forces is handed
    /// Scheduler.Default directly, so an IScheduler registered in the container has no effect on
    /// that page. Settings is registered as a two-argument Func with a nullable anchor, so
    /// resolving Func&lt;IScreen, SettingsViewModel&gt; finds nothing. If the same Func type is registered twice,
    /// GetService returns the last registration, so each page type must appear only once.
    /// </summary>
    public static IServiceCollection AddPageViewModelFactories(this IServiceCollection services)
    {
        // Geometry pulls in the import view model, IConcreteSectionProvider and the design-code
        // edit service as constructor dependencies. All of them must be registered before this
        // page can open, even when no import is started.
        services.AddSingleton<Func<IScreen, GeometryViewModel>>(sp => screen =>
            new GeometryViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<IConcreteSectionProvider>(),
                sp.GetRequiredService<IDesignCodeEditService>(),
                sp.GetRequiredService<ICoordinateConventionSource>(), sp.GetRequiredService<ConcreteGradeCatalog>(),
                sp.GetRequiredService<SectionUsageService>(),
                sp.GetRequiredService<FeedbackLauncher>(),
                sp.GetRequiredService<Section.Core.ViewModels.Geometry.Import.SectionImportViewModel>()));

        // ---- Materials editing. ---------------------------------
        services.AddSingleton<Func<IScreen, ConcreteViewModel>>(sp => screen =>
            new ConcreteViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<MaterialLibraryService>(),
                sp.GetRequiredService<ConcreteGradeCatalog>(),
                sp.GetRequiredService<ITelemetryService>(),
                sp.GetRequiredService<IToastService>()));
        // Steel and ShearReinforcement both depend on SteelGradeService and
        // ReinforcementGradeCatalog. Changing how either is registered affects both pages.
        services.AddSingleton<Func<IScreen, SteelViewModel>>(sp => screen =>
            new SteelViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<SteelGradeService>(),
                sp.GetRequiredService<ReinforcementGradeCatalog>(),
                sp.GetRequiredService<IToastService>()));

        // CreepShrinkage binds its routing IScreen and is built directly off the StateStore.
        services.AddSingleton<Func<IScreen, CreepShrinkageViewModel>>(sp => screen =>
            new CreepShrinkageViewModel(screen, sp.GetRequiredService<StateStore>()));

        // ---- Fire. -------------------------------------------
        services.AddSingleton<Func<IScreen, FireViewModel>>(sp => screen =>
            new FireViewModel(screen, sp.GetRequiredService<StateStore>()));

        // ---- Exposure class. ------------------------
        services.AddSingleton<Func<IScreen, ExposureClassViewModel>>(sp => screen =>
            new ExposureClassViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<ICoverAdequacyService>()));

        // ---- Reinforcement / ShearReinforcement / Prestressing editing. -----
        // Per-screen, like Geometry above.
        services.AddSingleton<Func<IScreen, ReinforcementViewModel>>(sp => screen =>
            new ReinforcementViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<ICoverAdequacyService>(),
                sp.GetRequiredService<IReinforcementValidityProvider>(),
                sp.GetRequiredService<ICoordinateConventionSource>(),
                sp.GetRequiredService<IDesignCheckRunProvider>(),
                sp.GetRequiredService<IDialogHostService>(),
                sp.GetRequiredService<IAppSettingsService>()));
        // RC Shear.
        services.AddSingleton<Func<IScreen, ShearReinforcementViewModel>>(sp => screen =>
            new ShearReinforcementViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<ICoverAdequacyService>(),
                sp.GetRequiredService<SteelGradeService>(),
                sp.GetRequiredService<ReinforcementGradeCatalog>(),
                sp.GetRequiredService<IDesignCheckRunProvider>(),
                sp.GetRequiredService<ICoordinateConventionSource>(),
                sp.GetRequiredService<IConcreteSectionProvider>(),
                sp.GetRequiredService<IToastService>(),
                feedbackLauncher: sp.GetRequiredService<FeedbackLauncher>()));
        // PSC tendons/cover/bond.
        services.AddSingleton<Func<IScreen, PrestressingViewModel>>(sp => screen =>
            new PrestressingViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<ILoadCaseSelectionService>(),
                sp.GetRequiredService<ICoverAdequacyService>(),
                sp.GetRequiredService<IReinforcementValidityProvider>(),
                sp.GetRequiredService<StrandPatternLibraryService>(),
                sp.GetRequiredService<IFileDialogService>(),
                sp.GetRequiredService<ICoordinateConventionSource>(),
                sp.GetRequiredService<IConcreteSectionProvider>(),
                sp.GetRequiredService<IToastService>(),
                patternUsage: sp.GetRequiredService<StrandPatternUsageService>()));

        // ---- Forces. ---------------------
        // IScheduler here is the ViewModel's scheduler.
        services.AddSingleton<Func<IScreen, ForcesViewModel>>(sp => screen =>
            new ForcesViewModel(screen, sp.GetRequiredService<StateStore>(),
                Scheduler.Default,
                sp.GetRequiredService<ICoordinateConventionSource>(),
                sp.GetRequiredService<IAppSettingsService>(),
                sp.GetRequiredService<IDesignCodeEditService>(),
                sp.GetRequiredService<ICombinationProvider>()));

        // ---- Results. ------------------------------------
        services.AddSingleton<Func<IScreen, ResultsViewModel>>(sp => screen =>
            new ResultsViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<IDesignCheckRunProvider>(), sp.GetRequiredService<IDesignCheckService>(),
                sp.GetRequiredService<IStrutAngleProposer>(),
                       sp.GetRequiredService<IFixLeverService>(),
                       sp.GetRequiredService<ICoordinateConventionSource>(),
                       sp.GetRequiredService<INavigationService>(),
                       sp.GetRequiredService<IAppSettingsService>(),
                       sp.GetRequiredService<ITelemetryService>(),
                       sp.GetRequiredService<IChart3DSettingsService>(),
                sp.GetRequiredService<ILoadCaseSelectionService>()));

        // ---- Design. ----
        services.AddSingleton<Func<IScreen, DesignViewModel>>(sp => screen =>
            new DesignViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<IDesignProposalProvider>(),
                sp.GetRequiredService<IDesignCheckRunProvider>(),
                sp.GetRequiredService<IDesignCriteriaDefaults>(),
                sp.GetRequiredService<IToastService>(),
                sp.GetRequiredService<ITelemetryService>(),
                       sp.GetRequiredService<IChart3DSettingsService>(),
                       sp.GetRequiredService<IDesignCheckService>()));

        // ---- Report workspace. ---------------------------------------------------------
        services.AddSingleton<Func<IScreen, ReportViewModel>>(sp => screen =>
            new ReportViewModel(screen, sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<IConcreteSectionProvider>(),
                sp.GetRequiredService<IDesignCheckRunProvider>(),
                sp.GetRequiredService<IDesignCheckService>(),
                sp.GetRequiredService<IFileDialogService>()));

        // ---- Settings. `highlight` is the optional settings anchor passed on at construction. ------
        services.AddSingleton<Func<IScreen, SettingsAnchor?, SettingsViewModel>>(sp => (screen, highlight) =>
            new SettingsViewModel(screen, sp.GetRequiredService<IAppSettingsService>(),
                sp.GetRequiredService<IDesignCodeEditService>(),
                sp.GetRequiredService<IDesignCodeDefaults>(),
                sp.GetRequiredService<StateStore>(),
                sp.GetRequiredService<IChart3DSettingsService>(),
                sp.GetRequiredService<ICoordinateConventionSource>(),
                highlight));

        // Returning the same collection lets this call chain with the other Add* extensions.
        return services;
    }
}
