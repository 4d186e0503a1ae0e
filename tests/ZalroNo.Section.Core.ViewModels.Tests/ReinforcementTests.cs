using System.Reactive;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class ReinforcementTests
{
    internal static ReinforcementViewModel Page(Pages pages) => new(pages.Screen, pages.Store,
        pages.Get<ICoverAdequacyService>(), pages.Get<IReinforcementValidityProvider>(),
        pages.Get<ICoordinateConventionSource>(), pages.Get<IDesignCheckRunProvider>(),
        pages.Get<IDialogHostService>(), pages.Get<IAppSettingsService>());

    [Fact]
    public void ABarGoesInTheCornerAndARowOfThreeAboveIt()
    {
        using var pages = new Pages();
        var page = Page(pages);
        pages.Settle();

        pages.Run(page.BarsGrid.AddBarCommand, Unit.Default);
        // The new project's 300 × 500 rectangle holds no bars: the first 16 mm bar sits in the
        // bottom-left corner, as far from both faces.
        var corner = Assert.Single(pages.Store.CurrentState.Reinforcement.Bars);
        Assert.Equal(16, corner.Diameter);
        Assert.Equal(corner.X, corner.Y);

        pages.Run(page.RowsGrid.AddRowCommand, Unit.Default);
        // The row's first try (the corner bar's height) is taken, so it goes one step up:
        // φ + 20 = 36 mm higher. Its three bars span the width at the same cover from each face,
        // the third in the middle (x = 150).
        var row = pages.Store.CurrentState.Reinforcement.Bars.Skip(1).ToList();
        Assert.All(row, b => Assert.Equal(corner.Y + 36, b.Y, 6));
        Assert.Equal([corner.X, 150, 300 - corner.X], row.Select(b => b.X).Order().ToArray());
    }

    /// <summary>
    /// Once the 300 × 500 rectangle has no free row height left, neither adding a row nor duplicating the top one
    /// puts bars at or above the section's top: nothing is added.
    /// </summary>
    [Fact]
    public void ARowIsAddedOrDuplicatedOnlyInsideTheSection()
    {
        using var pages = new Pages();
        var page = Page(pages);
        pages.Settle();

        for (var row = 0; row < 20; row++)
            pages.Run(page.RowsGrid.AddRowCommand, Unit.Default);
        pages.Settle();
        var full = pages.Store.CurrentState.Reinforcement.Bars;
        pages.Run(page.Selection.DuplicateRowCommand, page.RowsGrid.Rows.MaxBy(row => row.Y));
        pages.Settle();

        Assert.All(full, bar => Assert.True(bar.Y < 500, $"A bar at y = {bar.Y} mm"));
        Assert.Equal(full, pages.Store.CurrentState.Reinforcement.Bars);
    }

    [Fact]
    public void AQuickPatternWithReplaceTickedLaysTheBarsItPreviews()
    {
        using var pages = new Pages();
        var page = Page(pages);
        // A new project, as the program seeds one: its 4 Ø16 corner pattern.
        pages.Store.LoadState(RememberedLayoutSeeder.SeedFreshProject(pages.Get<IDesignCodeDefaults>().Current),
            new SessionOrigin.NewProject());
        pages.Settle();

        var quick = page.QuickPatterns;
        using var dialog = new QuickPatternsDialogViewModel(quick.CurrentGeometry, quick.Seat,
            quick.CurrentReinforcement.Bars, quick.Faces, pages.Get<IAppSettingsService>(), page.PatternLine.LivePattern)
        {
            SelectedPattern = "SimpleBeam", Diameter = 25, BottomBars = 3, TopDiameter = 12, TopBars = 2, ReplaceMode = true,
        };
        pages.Settle();
        Assert.Equal(("5 bars", "As = 1699 mm²"), (dialog.BarCountText, dialog.AreaText));

        quick.ApplyQuickPattern(dialog.Request, dialog.GeneratedBars, dialog.AppendMode);
        pages.Settle();
        var laid = pages.Store.CurrentState.Reinforcement;
        Assert.Equal((5, 1699), (laid.Bars.Count, Math.Round(laid.TotalBarArea_mm2)));
    }

    [Fact]
    public void TheQuickPatternsDialogReopensOnTheTopBarsItsSimpleBeamLastLaid()
    {
        using var pages = new Pages();
        var page = Page(pages);
        pages.Settle();
        // The simple beam was last laid with Ø25 below and six Ø12 on top: six Ø12 fit across the
        // 300 mm rectangle, six Ø25 would not.
        var settings = pages.Get<IAppSettingsService>();
        settings.SetQuickPatterns(settings.QuickPatterns with { SelectedPattern = "SimpleBeam", Diameter = 25, TopDiameter = 12, TopBars = 6 });

        var quick = page.QuickPatterns;
        using var dialog = new QuickPatternsDialogViewModel(quick.CurrentGeometry, quick.Seat,
            quick.CurrentReinforcement.Bars, quick.Faces, settings);
        pages.Settle();
        Assert.Equal(("SimpleBeam", 6), (dialog.SelectedPattern, dialog.TopBars));
    }

    [Fact]
    public void ASlabStripPatternLaysItsBarsNoFurtherApartThanItsSpacing()
    {
        // A run of 228 mm between the outer bar centres of a 300 mm wide strip holds no whole
        // number of 150 mm spacings: three bars at 114 mm stay within the spacing, two would not.
        var bars = ReinforcementLayoutGenerator.Generate(RectangularGeometryState.Create(300, 200),
            new ReinforcementLayoutRequest { Pattern = "SlabStrip", Cover = 30, Diameter = 12, TopDiameter = 12, Spacing = 150 });

        var across = bars.Select(bar => bar.X).Order().ToArray();
        Assert.True(across.Length > 1);
        Assert.All(across.Zip(across.Skip(1), (left, right) => right - left), gap => Assert.True(gap <= 150 + 1e-9, $"{gap} mm apart"));
    }
}
