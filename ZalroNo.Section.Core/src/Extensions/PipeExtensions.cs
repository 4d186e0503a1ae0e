namespace ZalroNo.Section.Core;

/// <summary>Forward application: <c>x.Pipe(f)</c> is <c>f(x)</c>, for chaining a value through a function.</summary>
public static class PipeExtensions
{
    public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> apply) => apply(value);
}
