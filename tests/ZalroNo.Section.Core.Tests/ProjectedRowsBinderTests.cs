using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Helpers;

namespace ZalroNo.Section.Core.Tests;

public sealed class ProjectedRowsBinderTests
{
    private sealed record Row(Guid Id, string Name);

    /// <summary>
    /// Two rankings arrive before the scheduler binds the first, as when the source runs on a thread
    /// of its own: the first is still bound in its own order, not the second's.
    /// </summary>
    [Fact]
    public void EachSnapshotIsBoundInItsOwnOrder()
    {
        Row a = new(Guid.NewGuid(), "a"), b = new(Guid.NewGuid(), "b"), c = new(Guid.NewGuid(), "c");
        var source = new Subject<IReadOnlyList<Row>>();
        var scheduler = new HistoricalScheduler();
        var bound = new List<string>();
        using var rows = ProjectedRowsBinder.FilteredView(source, row => row.Id,
            onChangeset: items => bound.Add(string.Join(" ", items.Select(row => row.Name))), scheduler: scheduler);

        source.OnNext([a, b]);
        source.OnNext([b, a, c]);
        scheduler.Start();

        Assert.Equal("a b", bound[0]);
    }
}
