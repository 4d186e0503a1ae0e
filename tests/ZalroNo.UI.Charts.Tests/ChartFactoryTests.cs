using System.Reactive.Subjects;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;
using ZalroNo.UI.Charts.Factories;
using ZalroNo.UI.Charts.Markers;
using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.UI.Charts.Tests;

public class ChartFactoryTests
{
    private static SKColor Color(object? paint) => ((SolidColorPaint)paint!).Color;

    [Fact]
    public void FactoriesBuildThemedSeriesAxesAndFrameForADataSet()
    {
        var theme = new ChartThemeService(() => false);
        ObservablePoint[] moments = [new(0, 0), new(2.5, 120), new(5, 0)];
        ObservablePoint[] limit = [new(0, 100), new(5, 100)];

        var line = SeriesFactory.Line(theme, moments, "M_Ed", filled: true, dashArray: [4f, 2f]);
        var reference = SeriesFactory.ReferenceLine(theme, limit, "M_Rd");
        var x = AxisFactory.Create(theme, "x [m]", showSeparators: true, minLimit: 0, maxLimit: 5);
        var y = AxisFactory.Create(theme);
        var frame = FrameFactory.Create(theme);

        Assert.Same(moments, line.Values);
        Assert.Equal("M_Ed", line.Name);
        // Brand purple #800080, default 1.8 DIP; fill is the same purple at alpha 0x26.
        Assert.Equal(new SKColor(0x80, 0x00, 0x80), Color(line.Stroke));
        Assert.Equal(1.8f, line.Stroke!.StrokeThickness);
        Assert.IsType<DashEffect>(((SolidColorPaint)line.Stroke).PathEffect);
        Assert.Equal(new SKColor(0x80, 0x00, 0x80, 0x26), Color(line.Fill));
        Assert.Equal(0, line.GeometrySize);

        // Amber F59E0B at 1.5 DIP, never filled.
        Assert.Same(limit, reference.Values);
        Assert.Equal(new SKColor(0xF5, 0x9E, 0x0B), Color(reference.Stroke));
        Assert.Equal(1.5f, reference.Stroke!.StrokeThickness);
        Assert.Null(reference.Fill);

        Assert.Equal(("x [m]", 0d, 5d, true), (x.Name, x.MinLimit, x.MaxLimit, x.ShowSeparatorLines));
        Assert.NotNull(x.NamePaint);
        Assert.NotNull(x.SeparatorsPaint);
        // No title and no separators: the name and separator paints stay unset and the axis auto-scales.
        Assert.Null(y.NamePaint);
        Assert.Null(y.SeparatorsPaint);
        Assert.Null(y.MinLimit);
        // Light theme: black labels; frame border black at alpha 0x64 over a white plot area.
        Assert.Equal(SKColors.Black, Color(x.LabelsPaint));
        Assert.Equal(SKColors.Black.WithAlpha(0x64), Color(frame.Stroke));
        Assert.Equal(SKColors.White, Color(frame.Fill));
    }

    [Fact]
    public void ThemeChangeRepaintsDataLabelsBeforeNotifying()
    {
        var dark = false;
        var theme = new ChartThemeService(() => dark);
        var label = theme.CreateDataLabelPaint();
        SKColor seen = default;
        using var _ = theme.ThemeChanged.Subscribe(_ => seen = label.Color);

        dark = true;
        theme.RaiseThemeChanged();

        // Black in light mode becomes white in dark mode, already when subscribers hear of it.
        Assert.Equal(SKColors.White, seen);
    }

    [Fact]
    public void MarkerSetAppliesOnlyTheDiffOfEachSnapshot()
    {
        var source = new Subject<IEnumerable<(int Key, string Label)>>();
        var log = new List<string>();
        using var sync = new MarkerSetSync<int, (int Key, string Label), string>(
            source, i => i.Key, i => { log.Add("add " + i.Label); return i.Label; },
            (m, i) => log.Add($"update {m}->{i.Label}"), m => log.Add("remove " + m));

        source.OnNext([(1, "a"), (2, "b")]);
        source.OnNext([(1, "a"), (2, "B"), (3, "c")]);
        source.OnNext([(3, "c")]);

        // Key 1 is unchanged in the second snapshot, so nothing more is logged for it until it goes.
        // Order within one snapshot is not promised, so compare as a set.
        Assert.Equivalent(new[] { "add a", "add b", "update b->B", "add c", "remove a", "remove b" }, log, strict: true);
    }
}
