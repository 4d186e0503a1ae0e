/*
 * Keeps the axis convention in a BehaviorSubject. Current reads its latest value, and each
 * subscriber to ConventionChanged first receives the current convention, then each later distinct
 * one.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Reactive axis convention. Default is the YZ ordering.
/// </summary>
public sealed class CoordinateConventionSource : ICoordinateConventionSource
{
    private readonly BehaviorSubject<CoordinateConvention> _subject;

    public CoordinateConventionSource(CoordinateConvention initial = CoordinateConvention.YZ)
    {
        _subject = new BehaviorSubject<CoordinateConvention>(initial);
    }

    public CoordinateConvention Current => _subject.Value;

    public IObservable<CoordinateConvention> ConventionChanged =>
        _subject.DistinctUntilChanged();

    public void SetConvention(CoordinateConvention convention)
    {
        // Skipping equal values keeps the subject from pushing duplicates. DistinctUntilChanged
        // also filters per subscriber.
        if (_subject.Value == convention) return;
        _subject.OnNext(convention);
    }
}
