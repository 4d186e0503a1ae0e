using System.Reactive.Linq;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.Materials;
using Microsoft.Extensions.DependencyInjection;

namespace ZalroNo.Section.Core;

/// <summary>
/// Composition-root registrations for the shared headless state.
///
/// <para>Capability singletons register by their interface, so consumers share the app's
/// instances instead of constructing their own.</para>
/// </summary>
public static class SectionCoreServices
{
    /// <param name="editGate">The shell's edit gate; only the shell can build one over its own
    /// command manager (see <see cref="EditGate"/>).</param>
    public static IServiceCollection AddSectionCoreServices(
        this IServiceCollection services,
        Func<IServiceProvider, EditGate> editGate)
    {
        // This is a singleton, so editGate runs once, when StateStore is first resolved.
        services.AddSingleton(sp => new StateStore(editGate(sp)));
        services.AddSingleton(sp =>
        {
            // Skip(1) drops the first StateChanges emission, so it never signals a save. The
            // autosave shares the one StateStore the rest of the app edits.
            var stateStore = sp.GetRequiredService<StateStore>();
            // Every state change except a page read signals a save; the project and its
            // path are read when the save runs.
            return new Persistence.AutosaveService<AutosaveProject>(
                "Section",
                stateStore.StateChanges.Skip(1)
                    .Where(e => e.Cause != EditCause.PageRead)
                    .Select(_ => AutosaveProject.ChangeSignal),
                () => AutosaveProject.Of(stateStore.CurrentState),
                () => stateStore.CurrentFilePath);
        });
        services.AddSingleton<ICoordinateConventionSource, CoordinateConventionSource>();
        // NavigationService is also the navigation host.
        services.AddSingleton<NavigationService>();
        // Both interfaces forward to the one NavigationService singleton. Registering each with
        // NavigationService as its implementation type would give each interface a separate
        // instance.
        services.AddSingleton<INavigationService>(sp => sp.GetRequiredService<NavigationService>());
        services.AddSingleton<INavigationHost>(sp => sp.GetRequiredService<NavigationService>());
        services.AddSingleton<IChart3DSettingsService, Chart3DSettingsService>();
        services.AddSingleton<IDesignCodeDefaults, DesignCodeDefaults>();
        services.AddSingleton<IDesignCriteriaDefaults, DesignCriteriaDefaults>();
        // IAppSettingsService: the app-wide preferences file.
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        // The recent-files list of this product.
        services.AddSingleton(new RecentFilesService("Section"));
        services.AddSectionMaterials();
        services.AddSingleton<StrandPatternLibraryService>();
        // The file-backed strand-pattern usage store.
        services.AddSingleton<StrandPatternUsageService>();
        // The drawing-use ledger.
        services.AddSingleton<SectionUsageService>();
        services.AddSingleton<FeedbackLauncher>();
        services.AddSingleton<TheoryManualLauncher>();
        services.AddSingleton<ICombinationProvider, CombinationProvider>();
        // The shared picker's selection-change broadcast, registered next to the provider it rides on.
        services.AddSingleton<ILoadCaseSelectionService, LoadCaseSelectionService>();
        services.AddSingleton<INMMPointProvider, NMMPointProvider>();
        services.AddSingleton<IConcreteSectionProvider, ConcreteSectionProvider>();
        services.AddSingleton<IInteractionSurfaceProvider, InteractionSurfaceProvider>();
        services.AddSingleton<IZeroSliceProvider, ZeroSliceProvider>();
        services.AddSingleton<ILoadCaseSliceProvider, LoadCaseSliceProvider>();
        services.AddSingleton<IStressResultsProvider, StressResultsProvider>();
        services.AddSingleton<Services.Bending.ISelectedCaseBendingProvider, Services.Bending.SelectedCaseBendingProvider>();
        services.AddSingleton<ISectionAnalysisService, SectionAnalysisService>();
        services.AddSingleton<IDesignCodeEditService, DesignCodeEditService>();
        // The CAD drawing reader behind the section import.
        services.AddSingleton<ISectionDrawingReader, SectionDrawingReader>();
        // This is transient, so each resolve builds a new import view model, unlike the singletons
        // around it.
        services.AddTransient<SectionImportViewModel>();
        services.AddSingleton<CoverAdequacyService>();
        // Here and below, an interface resolved from the concrete singleton gets the same object
        // as the class. That is how one DesignCheckService serves both IDesignCheckService and
        // IStrutAngleProposer.
        services.AddSingleton<ICoverAdequacyService>(sp => sp.GetRequiredService<CoverAdequacyService>());
        services.AddSingleton<ReinforcementValidityProvider>();
        services.AddSingleton<IReinforcementValidityProvider>(sp => sp.GetRequiredService<ReinforcementValidityProvider>());
        services.AddSingleton<DesignCheckService>();
        services.AddSingleton<IDesignCheckService>(sp => sp.GetRequiredService<DesignCheckService>());
        // The design check service also proposes the strut angle.
        services.AddSingleton<IStrutAngleProposer>(sp => sp.GetRequiredService<DesignCheckService>());
        services.AddSingleton<IDesignCheckRunProvider, DesignCheckRunProvider>();
        services.AddSingleton<IGoverningSubCombinationService, GoverningSubCombinationService>();
        services.AddSingleton<DesignVerificationMemory>();
        services.AddSingleton<IDesignProposalService, DesignProposalService>();
        services.AddSingleton<Services.FixLevers.IFixLeverService, Services.FixLevers.FixLeverService>();
        services.AddSingleton<IDesignProposalProvider, DesignProposalProvider>();
        // The same collection is returned so that more registrations can be chained.
        return services;
    }
}
