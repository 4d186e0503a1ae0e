using System.Reactive.Subjects;
using Microsoft.Reactive.Testing;
using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Desktop.Tests;

public class ComputePipelineTests
{
    private static readonly TimeSpan Throttle = TimeSpan.FromTicks(100);

    [Fact]
    public void A_new_input_marks_the_result_in_flight_and_recomputes_once_after_the_throttle()
    {
        var scheduler = new TestScheduler();
        var trigger = new Subject<int>();
        var inputs = new List<int>();
        Computed<int>? last = null;
        using var _ = ComputePipeline.From(trigger, Throttle,
            (x, ct) => { inputs.Add(x); return Task.FromResult(x * 10); }, scheduler).Subscribe(c => last = c);

        trigger.OnNext(1);
        scheduler.AdvanceBy(100);
        Assert.Equal(Computed<int>.Success(10), last);

        // Two inputs within the throttle: in flight at once, with the last answer kept as ghost;
        // the compute then runs once, with the later input.
        trigger.OnNext(2);
        scheduler.AdvanceBy(50);
        trigger.OnNext(3);
        Assert.Equal((true, 10, 0), (last!.InFlight, last.Ghost, last.Answer));
        scheduler.AdvanceBy(100);

        Assert.Equal(Computed<int>.Success(30), last);
        Assert.Equal([1, 3], inputs);
    }

    [Fact]
    public void A_failing_compute_settles_to_its_error()
    {
        var scheduler = new TestScheduler();
        var trigger = new Subject<int>();
        Computed<int>? last = null;
        using var _ = ComputePipeline.From<int, int>(trigger, Throttle,
            (x, ct) => throw new InvalidOperationException("no section"), scheduler).Subscribe(c => last = c);

        trigger.OnNext(1);
        scheduler.AdvanceBy(100);

        Assert.Equal(("no section", false, 0), (last!.Error, last.InFlight, last.Ghost));
    }

    [Fact]
    public void FromComputed_waits_until_its_input_has_settled()
    {
        var scheduler = new TestScheduler();
        var input = new BehaviorSubject<Computed<int>>(Computed<int>.Empty);
        var inputs = new List<int>();
        Computed<int>? last = null;
        using var _ = ComputePipeline.FromComputed<int, int>(input, Throttle,
            (x, ct) => { inputs.Add(x); return Task.FromResult(x + 1); }, scheduler).Subscribe(c => last = c);
        scheduler.AdvanceBy(100);

        // A settled input arms the compute; the input going in flight before the throttle ends
        // cancels it, and nothing runs while it stays in flight.
        input.OnNext(Computed<int>.Success(4));
        scheduler.AdvanceBy(50);
        input.OnNext(Computed<int>.Success(4) with { InFlight = true });
        scheduler.AdvanceBy(500);
        Assert.True(last!.InFlight);

        input.OnNext(Computed<int>.Success(5));
        scheduler.AdvanceBy(100);

        // Empty at the start runs with its default ghost 0, then only 5 runs.
        Assert.Equal([0, 5], inputs);
        Assert.Equal(Computed<int>.Success(6), last);
    }
}
