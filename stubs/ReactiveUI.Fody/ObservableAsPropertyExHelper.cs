// Stand-in for the ReactiveUI.Fody package, which is not served. The woven getter of an
// [ObservableAsProperty] property reads Value from the helper that ToPropertyEx stores in it.
namespace ReactiveUI.Fody.Helpers;

public sealed class ObservableAsPropertyExHelper<T> : IDisposable
{
    private readonly ObservableAsPropertyHelper<T> _helper;

    internal ObservableAsPropertyExHelper(ObservableAsPropertyHelper<T> helper) => _helper = helper;

    public T Value => _helper.Value;

    public void Dispose() => _helper.Dispose();
}
