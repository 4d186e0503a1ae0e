using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels;

namespace ZalroNo.Section.WPF.Tests;

public class SettingsTests
{
    internal static SettingsViewModel SettingsPage(SectionApp app) =>
        app.Get<Func<ReactiveUI.IScreen, SettingsAnchor?, SettingsViewModel>>()(new PageTests.Screen(), null);

    /// <summary>What is chosen on the Settings page is written to the settings file and is in force at the next launch.</summary>
    [Fact]
    public void SettingsChosenOnTheSettingsPageAreInForceAtTheNextLaunch()
    {
        SectionApp.DeleteUserFile(SettingsPersistenceService.SettingsFile);
        using (var first = new SectionApp())
        {
            first.Get<SettingsPersistenceService>().LoadAndWire();
            var page = SettingsPage(first);
            Assert.True(page.AreUndoRedoMessagesEnabled); // a fresh install shows them

            page.ThemeChoice.SelectedKey = nameof(AppThemePreference.Dark);
            page.UtilizationWarningPercent = 80;
            page.AreUndoRedoMessagesEnabled = false;
            // Changes reach the disk 100 ms after the last of a burst.
            SpinWait.SpinUntil(() => File.Exists(SettingsPersistenceService.SettingsFile) &&
                                     File.ReadAllText(SettingsPersistenceService.SettingsFile).Contains("\"UndoRedoMessagesEnabled\": false"), 5000);
        }

        using var next = new SectionApp();
        next.Get<SettingsPersistenceService>().Load();
        var reopened = SettingsPage(next);

        Assert.Equal(AppThemePreference.Dark, next.Get<IAppSettingsService>().Theme);
        // 80 % is kept as the fraction 0.8; the failure limit stays at its default of 100 %.
        Assert.Equal(0.8, next.Get<IChart3DSettingsService>().WarningThreshold, 9);
        Assert.Equal(80, reopened.UtilizationWarningPercent, 9);
        Assert.Equal(100, reopened.UtilizationFailurePercent, 9);
        Assert.False(reopened.AreUndoRedoMessagesEnabled);
    }

    /// <summary>
    /// The design code on the Settings page: an annex brings its default edition (Sweden: BFS 2024:6), an
    /// edition of it can be picked, and an edition of Eurocode 2 that is not built yet makes no edit.
    /// </summary>
    [Fact]
    public void TheSettingsPageSetsTheNationalAnnexAndItsEdition()
    {
        using var app = new SectionApp();
        var page = SettingsPage(app);
        var store = app.Get<StateStore>();

        page.NationalAnnexChoice.SelectedKey = "se";
        Assert.Equal(("se", "bfs2024_6"), (store.CurrentState.DesignCode.NationalAnnexCode, store.CurrentState.DesignCode.NationalAnnexVersionCode));
        Assert.True(page.HasNationalAnnexEditions);

        page.SelectNationalAnnexEdition(page.NationalAnnexEditions.Single(e => e.VersionCode == "eks12"));
        Assert.Equal("eks12", store.CurrentState.DesignCode.NationalAnnexVersionCode);

        var edition = store.CurrentState.DesignCode.EurocodeVersionCode;
        page.EurocodeVersionChoice.SelectedKey = "2023";
        Assert.Equal(edition, store.CurrentState.DesignCode.EurocodeVersionCode);
        Assert.Equal("2004", edition);
    }
}
