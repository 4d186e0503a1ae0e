using System.Reactive;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class PrecastElementTests
{
    /// <summary>The window's page model as 022's window service builds it.</summary>
    private static PrecastElementWindowViewModel Window(Pages pages, PrecastWindowOpening opening) => new(
        new SectionPrecastMemberRunner(), pages.Get<ITelemetryService>(), pages.Get<IFileDialogService>(), new NoErrorDialogs(),
        pages.Get<ICoordinateConventionSource>(), pages.Get<ISectionDrawingReader>(), pages.Clock,
        pages.Get<IAppSettingsService>(), new PrecastSettingsService(pages.Folder), opening, pages.Gate,
        new StrandPatternServices(pages.Get<StrandPatternLibraryService>(), pages.Get<IFileDialogService>(),
            pages.Get<IToastService>(), pages.Get<StrandPatternUsageService>()),
        pages.Get<ConcreteGradeCatalog>());

    [Fact(Skip = "Open (issue 14): the embedded prefab extraction and strand-ladder data, and the example .aspe, are not in the first commit.")]
    public async Task AMemberIsCalculatedSavedOpenedAsTheExampleAndItsResultsExported()
    {
        using var pages = new Pages();
        var window = Window(pages, PrecastWindowOpening.First(Path.Combine(pages.Folder, "none.aspe"), starterLeft: true));
        pages.Settle();
        pages.Run(window.AddMemberCommand, Unit.Default);
        var tab = Assert.IsType<MemberTabViewModel>(window.SelectedTab);

        pages.Run(window.CalculateCommand, Unit.Default);
        pages.Until(() => window.Runs.Current.States.Values.All(s => s is not MemberRunState.Running));
        Assert.All(window.Runs.Current.States.Values, s => Assert.IsType<MemberRunState.Ran>(s));

        // Saved as a project file, the project opens in another window as the example it ships as.
        pages.Files.Path = Path.Combine(pages.Folder, "Precast Element example.aspe");
        pages.Run(window.SaveAsCommand, Unit.Default);
        var example = Window(pages, PrecastWindowOpening.First(pages.Files.Path, starterLeft: false));
        pages.Settle();
        Assert.True(example.IsExample);
        Assert.Equal(window.Store.Current.Members.Count, example.Store.Current.Members.Count);

        pages.Files.Path = Path.Combine(pages.Folder, "results.xlsx");
        Assert.True(await window.ExportResultsAsync(tab));
        Assert.True(new FileInfo(pages.Files.Path).Length > 0);
    }

    private sealed class NoErrorDialogs : IErrorDialogService
    {
        public Task ShowErrorAsync(string title, string message, string? details = null) => throw new InvalidOperationException(message + " " + details);
        public Task ShowExceptionAsync(string title, Exception exception) => throw exception;
        public Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null) => Task.FromResult(ConfirmationResult.DontSave);
    }
}
