// Part of the stand-in for ReactiveUI.SourceGenerators' [IViewFor<T>]: lets records compile
// for netstandard2.0, which the compiler loads generators from.
namespace System.Runtime.CompilerServices;

internal static class IsExternalInit
{
}
