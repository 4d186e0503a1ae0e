using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DomainObjects.Formatting;
using DynamicData;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Six flags, one per force column: true where the column shows only zeros in the result set
/// and should be hidden.
/// </summary>
public sealed record ZeroOnlyForceColumns(bool N, bool Mx, bool My, bool Vy, bool Vx, bool T)
{
    /// <summary>
    /// Nothing hidden; returned for empty input and for all-zero results.
    /// </summary>
    public static readonly ZeroOnlyForceColumns None = new(false, false, false, false, false, false);

    public bool Any => N || Mx || My || Vy || Vx || T;

    /// <summary>Display names of the hidden columns — matches the axis display convention.</summary>
    public string DisplayNames(CoordinateConvention convention)
    {
        var axes = DisplayAxes.For(convention);
        var horizontalMoment = "$M_{" + axes.Horizontal.Subscript + "}$";
        var verticalMoment = "$M_{" + axes.Vertical.Subscript + "}$";
        var horizontalShear = "$V_{" + axes.Horizontal.Subscript + "}$";
        var verticalShear = "$V_{" + axes.Vertical.Subscript + "}$";

        var names = new List<string>(capacity: 6);
        if (N) names.Add("$N$");
        if (Mx) names.Add(horizontalMoment);
        if (My) names.Add(verticalMoment);
        // Shear pairs with the axes the opposite way to moments: Vy takes the vertical subscript
        // and Vx the horizontal one.
        if (Vy) names.Add(verticalShear);
        if (Vx) names.Add(horizontalShear);
        if (T) names.Add("$T$");
        // An empty string results when no flag is set.
        return string.Join(", ", names);
    }
}

/// <summary>
/// Per-result-set flags of "this force column is zero-only". Decides from the values the views
/// would show, using the same formatting rule (a value within the forces-page precision of 0
/// renders as "0"). A single-value row is zero where its value is zero; a min/max pair only where
/// both extremes are. Rows with neither are ignored. With no rows at all there is nothing to hide,
/// and when every column would be hidden none is.
/// </summary>
internal static class ZeroOnlyForceColumnsProjection
{
    /// <summary>
    /// Only changes to these six properties trigger a recompute; a force property added to the row
    /// must be listed here to be watched.
    /// </summary>
    private static readonly ImmutableHashSet<string> LoadForcePropertyNames = ImmutableHashSet.Create(
        nameof(BasicLoadRowViewModel.N_kN),
        nameof(BasicLoadRowViewModel.Mx_kNm),
        nameof(BasicLoadRowViewModel.My_kNm),
        nameof(BasicLoadRowViewModel.Vx_kN),
        nameof(BasicLoadRowViewModel.Vy_kN),
        nameof(BasicLoadRowViewModel.T_kNm));

    public static ZeroOnlyForceColumns Compute(IReadOnlyCollection<IDesignForceRow> rows)
    {
        // Rows with neither single values nor a range are dropped here, so their unset values
        // never reach the single-value check.
        var populated = rows.Where(row => row.HasSingleForceValues || row.HasForceRange).ToArray();
        if (populated.Length == 0) return ZeroOnlyForceColumns.None;

        // Arguments follow the record's positional order N, Mx, My, Vy, Vx, T; swapping Vy and Vx
        // here would cross the shear flags.
        var flags = new ZeroOnlyForceColumns(
            IsZeroOnly(populated, row => row.N_kN, row => row.N_min_kN, row => row.N_max_kN),
            IsZeroOnly(populated, row => row.Mx_kNm, row => row.Mx_min_kNm, row => row.Mx_max_kNm),
            IsZeroOnly(populated, row => row.My_kNm, row => row.My_min_kNm, row => row.My_max_kNm),
            IsZeroOnly(populated, row => row.Vy_kN, row => row.Vy_min_kN, row => row.Vy_max_kN),
            IsZeroOnly(populated, row => row.Vx_kN, row => row.Vx_min_kN, row => row.Vx_max_kN),
            IsZeroOnly(populated, row => row.T_kNm, row => row.T_min_kNm, row => row.T_max_kNm));

        // An all-zero result set still keeps its columns: hiding all six force columns would
        // leave a bare "Name | Ratio | …" table.
        return flags is { N: true, Mx: true, My: true, Vy: true, Vx: true, T: true }
            ? ZeroOnlyForceColumns.None
            : flags;
    }

    /// <summary>
    /// The flags from the merged rows' force values, throttled so that a burst of edits settles
    /// into one update instead of a flicker.
    /// </summary>
    public static IObservable<ZeroOnlyForceColumns> Create(
        IObservable<IChangeSet<IDesignForceRow>> mergedRows,
        IScheduler scheduler) =>
        ColumnExtremaProjection.ObserveForceValues(mergedRows)
            .Select(Compute)
            .DistinctUntilChanged()
            .Throttle(ColumnExtremaProjection.ThrottleWindow, scheduler: scheduler)
            .Replay(1)
            .RefCount();

    /// <summary>
    /// The same flags for the pre-run characteristic-loads table: a column whose rows all show
    /// zero is hidden.
    /// </summary>
    public static ZeroOnlyForceColumns ComputeForCharacteristicLoads(
        IReadOnlyCollection<BasicLoadRowViewModel> rows)
    {
        // All would be true for every column on an empty table; returning None early keeps an
        // empty table showing its columns.
        if (rows.Count == 0) return ZeroOnlyForceColumns.None;
        var flags = new ZeroOnlyForceColumns(
            rows.All(row => IsDisplayedAsZero(row.N_kN)),
            rows.All(row => IsDisplayedAsZero(row.Mx_kNm)),
            rows.All(row => IsDisplayedAsZero(row.My_kNm)),
            rows.All(row => IsDisplayedAsZero(row.Vy_kN)),
            rows.All(row => IsDisplayedAsZero(row.Vx_kN)),
            rows.All(row => IsDisplayedAsZero(row.T_kNm)));
        return flags is { N: true, Mx: true, My: true, Vy: true, Vx: true, T: true }
            ? ZeroOnlyForceColumns.None
            : flags;
    }

    /// <summary>
    /// Flags from the load editor's rows, recomputed whenever a row raises a change of one of its
    /// load-force properties.
    /// </summary>
    public static IObservable<ZeroOnlyForceColumns> CreateForCharacteristicLoads(
        IObservable<IChangeSet<BasicLoadRowViewModel>> loadRows,
        IScheduler scheduler) =>
        loadRows
            .AutoRefreshOnObservable(WhenLoadForceValuesChange)
            .ToCollection()
            .Select(ComputeForCharacteristicLoads)
            .DistinctUntilChanged()
            .Throttle(ColumnExtremaProjection.ThrottleWindow, scheduler: scheduler)
            .Replay(1)
            .RefCount();

    /// <summary>
    /// A null property name signals that any property may have changed, so it also triggers a
    /// recompute.
    /// </summary>
    private static IObservable<Unit> WhenLoadForceValuesChange(BasicLoadRowViewModel row) =>
        Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                handler => row.PropertyChanged += handler,
                handler => row.PropertyChanged -= handler)
            .Where(change => change.EventArgs.PropertyName is null ||
                LoadForcePropertyNames.Contains(change.EventArgs.PropertyName))
            .Select(_ => Unit.Default);

    /// <summary>
    /// A range row is judged only by its min and max, both of which must show as zero; its single
    /// value is then ignored.
    /// </summary>
    private static bool IsZeroOnly(IEnumerable<IDesignForceRow> rows,
        Func<IDesignForceRow, double> single,
        Func<IDesignForceRow, double> minimum,
        Func<IDesignForceRow, double> maximum) =>
        rows.All(row => row.HasForceRange
            ? IsDisplayedAsZero(minimum(row)) && IsDisplayedAsZero(maximum(row))
            : IsDisplayedAsZero(single(row)));

    /// <summary>
    /// This uses the forces-page rounding, so a column is hidden only when every cell would render
    /// as "0", not only when values are exactly zero.
    /// </summary>
    private static bool IsDisplayedAsZero(double value) => ForcesPagePrecision.ShowsAsZero(value);
}
