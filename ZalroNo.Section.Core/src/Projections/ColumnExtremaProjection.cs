/*
 * Turns a live set of design-force rows into per-column minimum and maximum values, then tells
 * which cells of a given row sit at those extremes. Create re-emits the whole row collection
 * whenever a row is added, removed or changes a force property. It pairs that collection with the
 * highlight toggle and runs Compute only while the toggle is on. It then throttles and shares the
 * latest snapshot. KeysForRow reads one row against a snapshot's extrema and returns keys such as
 * "Mx_max". The replayed last snapshot is the only state kept between calls.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using ZalroNo.Section.DomainObjects.Formatting;

using DynamicData;

namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Column extrema, highlight gating, and throttle — one pipeline for Workbench (merged union)
/// and Forces (per-page list).
/// </summary>
internal static class ColumnExtremaProjection
{
    /// <summary>
    /// A row's value counts as the extreme when it lies within 0.05 of it: with an Mx maximum of
    /// 120.00, a row at 119.97 differs by 0.03 and is marked, while one at 119.90 is not.
    /// </summary>
    internal const double Tolerance = 0.05;

    /// <summary>
    /// The throttle passes a snapshot on only after 150 ms with no newer one, so a burst of edits
    /// costs one extrema pass.
    /// </summary>
    internal static readonly TimeSpan ThrottleWindow = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// Property names whose change alters a row's force cells.
    /// </summary>
    private static readonly ImmutableHashSet<string> ForcePropertyNames = ImmutableHashSet.Create(
        nameof(IDesignForceRow.HasSingleForceValues),
        nameof(IDesignForceRow.HasForceRange),
        nameof(IDesignForceRow.N_kN),
        nameof(IDesignForceRow.Mx_kNm),
        nameof(IDesignForceRow.My_kNm),
        nameof(IDesignForceRow.Vx_kN),
        nameof(IDesignForceRow.Vy_kN),
        nameof(IDesignForceRow.T_kNm),
        nameof(IDesignForceRow.N_min_kN),
        nameof(IDesignForceRow.N_max_kN),
        nameof(IDesignForceRow.Mx_min_kNm),
        nameof(IDesignForceRow.Mx_max_kNm),
        nameof(IDesignForceRow.My_min_kNm),
        nameof(IDesignForceRow.My_max_kNm),
        nameof(IDesignForceRow.Vx_min_kN),
        nameof(IDesignForceRow.Vx_max_kN),
        nameof(IDesignForceRow.Vy_min_kN),
        nameof(IDesignForceRow.Vy_max_kN),
        nameof(IDesignForceRow.T_min_kNm),
        nameof(IDesignForceRow.T_max_kNm));

    /// <summary>Per-column min/max over rows carrying forces. A single row has no extreme to mark.</summary>
    public static DesignForceColumnExtrema Compute(IReadOnlyCollection<IDesignForceRow> rows)
    {
        // Rows with neither flag set are left out of both the row count and every column's
        // extremes.
        var withForces = rows.Where(HasForces).ToArray();
        // With zero or one row carrying forces there is nothing to compare, and the Empty result
        // later makes KeysForRow return no keys.
        if (withForces.Length <= 1)
        {
            return DesignForceColumnExtrema.Empty;
        }

        var n = new ExtremaAccumulator();
        var mx = new ExtremaAccumulator();
        var my = new ExtremaAccumulator();
        var vx = new ExtremaAccumulator();
        var vy = new ExtremaAccumulator();
        var t = new ExtremaAccumulator();

        // Every row feeds all six columns, so each column's extremes are taken over the same set
        // of rows.
        foreach (var row in withForces)
        {
            Include(n, row, row.N_kN, row.N_min_kN, row.N_max_kN);
            Include(mx, row, row.Mx_kNm, row.Mx_min_kNm, row.Mx_max_kNm);
            Include(my, row, row.My_kNm, row.My_min_kNm, row.My_max_kNm);
            Include(vx, row, row.Vx_kN, row.Vx_min_kN, row.Vx_max_kN);
            Include(vy, row, row.Vy_kN, row.Vy_min_kN, row.Vy_max_kN);
            Include(t, row, row.T_kNm, row.T_min_kNm, row.T_max_kNm);
        }

        return new DesignForceColumnExtrema(
            n.ToExtrema(),
            mx.ToExtrema(),
            my.ToExtrema(),
            vx.ToExtrema(),
            vy.ToExtrema(),
            t.ToExtrema());
    }

    /// <summary>
    /// Bolded column cells for <paramref name="row"/>. Highlight toggle is applied upstream
    /// (no marks when off). Set-only semantics — does not touch render state.
    /// </summary>
    public static ImmutableHashSet<string> KeysForRow(IDesignForceRow row, DesignForceColumnExtrema extrema)
    {
        // Create passes Empty while highlighting is off, so this same comparison is what turns
        // marking off.
        if (!HasForces(row) || extrema == DesignForceColumnExtrema.Empty)
        {
            return ImmutableHashSet<string>.Empty;
        }

        var builder = ImmutableHashSet.CreateBuilder<string>();
        AddKeys(builder, row, row.N_kN, row.N_min_kN, row.N_max_kN, extrema.N, "N");
        AddKeys(builder, row, row.Mx_kNm, row.Mx_min_kNm, row.Mx_max_kNm, extrema.Mx, "Mx");
        AddKeys(builder, row, row.My_kNm, row.My_min_kNm, row.My_max_kNm, extrema.My, "My");
        AddKeys(builder, row, row.Vx_kN, row.Vx_min_kN, row.Vx_max_kN, extrema.Vx, "Vx");
        AddKeys(builder, row, row.Vy_kN, row.Vy_min_kN, row.Vy_max_kN, extrema.Vy, "Vy");
        AddKeys(builder, row, row.T_kNm, row.T_min_kNm, row.T_max_kNm, extrema.T, "T");
        return builder.ToImmutable();
    }

    /// <summary>
    /// Hot + replay(1) + RefCount. Unsubscribe cancels pending throttle. Cells consume
    /// <see cref="ColumnExtremaSnapshot"/> — never subscribe here from cell code.
    /// </summary>
    public static IObservable<ColumnExtremaSnapshot> Create(
        IObservable<IChangeSet<IDesignForceRow>> mergedRows,
        IObservable<bool> highlightEnabled,
        IScheduler scheduler)
    {
        var cellValues = ObserveForceValues(mergedRows);

        // CombineLatest emits nothing until both the rows and the toggle have produced a first
        // value. Replay(1) hands late subscribers the last snapshot, and RefCount drops the
        // upstream subscription once the last subscriber leaves.
        return cellValues
            .CombineLatest(
                highlightEnabled,
                static (rows, on) =>
                    new ColumnExtremaSnapshot(
                        rows,
                        on ? Compute(rows) : DesignForceColumnExtrema.Empty,
                        on))
            .Throttle(ThrottleWindow, scheduler)
            .Replay(1)
            .RefCount();
    }

    /// <summary>
    /// Force-cell watcher: one subscription per row, dropped on removal. Only the force names
    /// (and the null "refresh all" marker) reach the snapshot.
    /// </summary>
    internal static IObservable<IReadOnlyCollection<IDesignForceRow>> ObserveForceValues(
        IObservable<IChangeSet<IDesignForceRow>> mergedRows) =>
        mergedRows.AutoRefreshOnObservable(WhenForceValuesChange).ToCollection();

    /// <summary>
    /// A row that does not raise PropertyChanged is only picked up when the change set adds or
    /// removes it; later edits to it do not refresh the snapshot.
    /// </summary>
    private static IObservable<Unit> WhenForceValuesChange(IDesignForceRow row)
    {
        if (row is not INotifyPropertyChanged notifyingRow)
        {
            return Observable.Empty<Unit>();
        }

        // The filter is what keeps the quiet window quiet: the snapshot recomputes extrema
        // across every row per emission.
        return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                h => notifyingRow.PropertyChanged += h,
                h => notifyingRow.PropertyChanged -= h)
            .Where(change => change.EventArgs.PropertyName is null
                             || ForcePropertyNames.Contains(change.EventArgs.PropertyName))
            .Select(static _ => Unit.Default);
    }

    private static bool HasForces(IDesignForceRow row) =>
        row.HasForceRange || row.HasSingleForceValues;

    private static void Include(
        ExtremaAccumulator accumulator,
        IDesignForceRow row,
        double singleValue,
        double minValue,
        double maxValue)
    {
        // When a row reports a range, its range bounds are used even if it also reports single
        // values; otherwise its single value counts as both the low and the high end.
        if (row.HasForceRange)
        {
            accumulator.Include(minValue, maxValue);
        }
        else
        {
            accumulator.Include(singleValue, singleValue);
        }
    }

    private sealed class ExtremaAccumulator
    {
        /// <summary>
        /// These sentinels are replaced by the first Include. Compute only builds accumulators when
        /// at least two rows are present, so the sentinels never reach a ColumnExtrema.
        /// </summary>
        private double _min = double.MaxValue;
        private double _max = double.MinValue;

        public void Include(double minValue, double maxValue)
        {
            if (minValue < _min)
            {
                _min = minValue;
            }

            if (maxValue > _max)
            {
                _max = maxValue;
            }
        }

        public ColumnExtrema ToExtrema() => new(_min, _max);
    }

    private static void AddKeys(
        ImmutableHashSet<string>.Builder builder,
        IDesignForceRow row,
        double singleValue,
        double minValue,
        double maxValue,
        ColumnExtrema extrema,
        string columnPrefix)
    {
        // Skip all-zero columns — bolding every calm cell is noise, not signal.
        if (ForcesPagePrecision.ShowsAsZero(extrema.Min) && ForcesPagePrecision.ShowsAsZero(extrema.Max))
        {
            return;
        }

        // Only a positive maximum and a negative minimum can be marked. For a column spanning 5 to
        // 30 only "_max" is possible, and for -40 to -10 only "_min" is. An extreme that displays
        // as zero is never marked.
        var acceptsMax = extrema.Max > 0d && !ForcesPagePrecision.ShowsAsZero(extrema.Max);
        var acceptsMin = extrema.Min < 0d && !ForcesPagePrecision.ShowsAsZero(extrema.Min);
        // A single-valued row checks the same value against both ends. A ranged row checks its own
        // max against the column max and its own min against the column min.
        var (rowMax, rowMin) = row.HasSingleForceValues
            ? (maxValue: singleValue, minValue: singleValue)
            : (maxValue, minValue);

        // Several rows can fall within the tolerance of the same extreme, and each of them gets
        // the key.
        if (acceptsMax && Math.Abs(rowMax - extrema.Max) < Tolerance)
        {
            builder.Add(columnPrefix + "_max");
        }

        if (acceptsMin && Math.Abs(rowMin - extrema.Min) < Tolerance)
        {
            builder.Add(columnPrefix + "_min");
        }
    }
}

/// <summary>Replay payload: rows + extrema + gate in one immutable emission.</summary>
internal sealed record ColumnExtremaSnapshot(
    IReadOnlyCollection<IDesignForceRow> Rows,
    DesignForceColumnExtrema Extrema,
    bool HighlightEnabled);
