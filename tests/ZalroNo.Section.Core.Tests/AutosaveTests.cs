/*
 * Checks that work autosaved in one composed session is recovered in the next. The constructor
 * points both XDG_DATA_HOME and LOCALAPPDATA at the test's temp folder, so the autosave written by
 * the first container is the one the second finds, and Dispose restores the earlier values.
 * Environment variables are process-wide, so the redirect also holds for any test that runs while
 * this one is alive.
 */
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Tests;

public sealed class AutosaveTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("section-core-autosave").FullName;
    /// <summary>
    /// Earlier values are kept for Dispose; setting a variable back to null removes it, which
    /// restores an unset variable.
    /// </summary>
    private readonly string? _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string? _localAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");

    public AutosaveTests()
    {
        // The autosave folder lies under the local application data folder: kept inside this test's folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", _dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", _localAppData);
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void UnsavedWorkIsRecoveredFromTheAutosave()
    {
        // The first container is disposed before the second is composed, so recovery sees only
        // what reached the disk.
        using (var services = SectionCore.Compose())
        {
            var store = services.GetRequiredService<StateStore>();
            var autosave = services.GetRequiredService<AutosaveService<AutosaveProject>>();
            store.LoadState(ApplicationState.CreateDefault(), new SessionOrigin.NewProject());
            store.DispatchImmediate(EditDescriptors.AssistantSetRectangularDimensions(),
                s => s.WithGeometry(RectangularGeometryState.Create(350, 700)));
            // Saved now rather than after the quiet period.
            autosave.ForceAutosave();
            Assert.True(autosave.HasAutosave());
        }

        // The next session finds the autosave and recovers the edited rectangle.
        using var next = SectionCore.Compose();
        var recovery = next.GetRequiredService<AutosaveService<AutosaveProject>>();
        var data = recovery.RecoverAutosave();
        Assert.NotNull(data);
        // The recovered data carries the project JSON, which is read the same way an opened file
        // is.
        var read = ProjectFileReader.Open(data.State.ProjectJson, DesignCodeState.Empty, ConcreteRateSeed.SwedishDefault);
        var opened = Assert.IsType<ProjectFileRead.Opened>(read);
        var recoveredStore = next.GetRequiredService<StateStore>();
        // Loaded as recovered rather than through LoadState, unlike an opened file.
        recoveredStore.LoadStateAsRecovered(opened.State);

        Assert.Equal(RectangularGeometryState.Create(350, 700), recoveredStore.CurrentState.Geometry);
        // Clearing removes the autosave, so HasAutosave turns false.
        recovery.ClearAutosave();
        Assert.False(recovery.HasAutosave());
    }
}
