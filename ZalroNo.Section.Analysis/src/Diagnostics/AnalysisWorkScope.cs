namespace ZalroNo.Section.Analysis.Diagnostics;

/// <summary>
/// Ambient (async-local) counter scope that tallies the repeated work an analysis
/// performs — stress-field assemblies, triangulations, per-element stress evaluations, collapsed
/// tendon geometries, and the per-strain-state working-material solves and integrands. Instrumenting
/// through an ambient scope keeps the interfaces and the production path untouched, and degrades to
/// no-ops when no scope is active.
/// </summary>
/// <remarks>
/// The counters are <see cref="System.Threading.Interlocked"/>-guarded, so a count is the true total
/// when parallel workers share the scope.
/// </remarks>
public sealed class AnalysisWorkScope : IDisposable
{
    /// <summary>The async-local ambient scope; each dispose restores the enclosing one.</summary>
    private static readonly AsyncLocal<AnalysisWorkScope?> Ambient = new();

    /// <summary>
    /// The scope that was ambient when Begin ran. Dispose puts it back, so nested scopes must be
    /// disposed innermost first for the chain to unwind correctly.
    /// </summary>
    private readonly AnalysisWorkScope? _outer;
    /// <summary>
    /// Each count belongs to this scope only. Work counted inside a nested scope is never added to
    /// its outer scope.
    /// </summary>
    private long _stressFieldAssemblies;
    private long _triangulations;
    private long _ultimateElementsVisited;
    private long _ultimateElementsSkipped;
    private long _shearGeometryExtractions;
    private long _workingStateSolves;
    private long _workingStateIntegrands;
    private long _splits;
    private long _sectionCheckPasses;

    /// <summary>Creates a scope that remembers the enclosing one, if any.</summary>
    private AnalysisWorkScope(AnalysisWorkScope? outer)
    {
        _outer = outer;
    }

    /// <summary>Begins a nested ambient scope on the current async context; dispose to restore.</summary>
    public static AnalysisWorkScope Begin()
    {
        // Capture the current ambient scope before replacing it, so Dispose can restore it.
        var scope = new AnalysisWorkScope(Ambient.Value);
        // AsyncLocal carries this value into awaits and tasks started afterwards from this
        // context. Parallel workers launched inside the scope therefore count against it. A scope
        // begun inside a child flow never becomes visible to the caller.
        Ambient.Value = scope;
        return scope;
    }

    /// <summary>Restores the enclosing ambient scope (or none).</summary>
    public void Dispose()
    {
        // This restores the enclosing scope rather than clearing the slot, so an outer scope
        // resumes counting.
        Ambient.Value = _outer;
    }

    /// <summary>The number of stress-field assemblies counted in this scope.</summary>
    public long StressFieldAssemblies => Interlocked.Read(ref _stressFieldAssemblies);

    /// <summary>The number of full triangulations counted in this scope.</summary>
    public long Triangulations => Interlocked.Read(ref _triangulations);

    /// <summary>The number of collapsed tendon geometries extracted in this scope.</summary>
    public long ShearGeometryExtractions => Interlocked.Read(ref _shearGeometryExtractions);

    /// <summary>Counts one stress-field assembly against the ambient scope, if any.</summary>
    public static void CountStressFieldAssembly()
    {
        // Ambient.Value is read once. With no active scope the call does nothing.
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._stressFieldAssemblies);
    }

    /// <summary>Counts one full triangulation against the ambient scope, if any.</summary>
    public static void CountTriangulation()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._triangulations);
    }

    /// <summary>The live (not yet pruned) ultimate-stress elements visited in this scope.</summary>
    public long UltimateElementsVisited => Interlocked.Read(ref _ultimateElementsVisited);

    /// <summary>The collapsed sub-stress ultimate-stress elements skipped in this scope.</summary>
    public long UltimateElementsSkipped => Interlocked.Read(ref _ultimateElementsSkipped);

    /// <summary>Counts one tendon's ultimate-stress elements against the ambient scope, if any:
    /// those visited and those the cutoff collapses.</summary>
    public static void CountUltimateElements(int visited, int skipped)
    {
        // With no active scope, neither count moves.
        if (Ambient.Value is not { } s) return;
        // The two adds are separate atomic steps. A concurrent reader may see the visited count
        // updated before the skipped one. The arguments are added as given, without checks.
        Interlocked.Add(ref s._ultimateElementsVisited, visited);
        Interlocked.Add(ref s._ultimateElementsSkipped, skipped);
    }

    /// <summary>Counts one collapsed tendon geometry against the ambient scope, if any.</summary>
    public static void CountShearGeometryExtraction()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._shearGeometryExtractions);
    }

    /// <summary>The per-strain-state working-material neutral-axis solves counted in this scope.</summary>
    public long WorkingStateSolves => Interlocked.Read(ref _workingStateSolves);

    /// <summary>The per-strain-state working-material line-integral integrands counted in this scope.</summary>
    public long WorkingStateIntegrands => Interlocked.Read(ref _workingStateIntegrands);

    /// <summary>Counts one per-strain-state working-material solve against the ambient scope, if any.</summary>
    public static void CountWorkingStateSolve()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._workingStateSolves);
    }

    /// <summary>Counts one per-strain-state working-material integrand against the ambient scope, if any.</summary>
    public static void CountWorkingStateIntegrand()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._workingStateIntegrands);
    }

    /// <summary>The triangulation vertex/segment insertions counted in this scope.</summary>
    public long Splits => Interlocked.Read(ref _splits);

    /// <summary>Counts one triangulation vertex insertion against the ambient scope, if any.</summary>
    public static void CountSplit()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._splits);
    }

    /// <summary>The section capacity checks counted in this scope.</summary>
    public long SectionCheckPasses => Interlocked.Read(ref _sectionCheckPasses);

    /// <summary>Counts one section capacity check against the ambient scope, if any.</summary>
    public static void CountSectionCheckPass()
    {
        if (Ambient.Value is { } s) Interlocked.Increment(ref s._sectionCheckPasses);
    }
}
