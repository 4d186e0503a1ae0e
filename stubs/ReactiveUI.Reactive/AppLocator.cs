// Stand-in for Splat's newer AppLocator, which Splat 15.1.1 (the version ReactiveUI 20.1.1 is built on) lacks.
namespace Splat;

/// <summary>The application-wide service locator, kept in Locator of the served version.</summary>
public static class AppLocator
{
    public static IReadonlyDependencyResolver Current => Locator.Current;

    public static IMutableDependencyResolver CurrentMutable => Locator.CurrentMutable;
}
