using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra.Double;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The result of a self-consistent cracked-moment solve (<see cref="CrackedSection.AnalyzeCracked"/>). It captures the
/// neutral axis orientation and location, the post-crack cracked cross-section, and the stiffness of that geometry.
/// </summary>
public readonly record struct SelfConsistentCrackedResult
{
    /// <summary>
    /// A default instance leaves this null, so CrackedGeometries and IsTieState are only usable on
    /// values built through the internal constructor.
    /// </summary>
    private readonly CrackedPieces _pieces;

    internal SelfConsistentCrackedResult(
        Angle Theta,
        Point NeutralAxisPoint,
        CrackedPieces Pieces,
        Force EA,
        Point Centroid,
        double EI_xx,
        double EI_yy,
        double EI_xy,
        StressAnalysisResult Field,
        int Iterations,
        Length NeutralAxisDepth,
        Force SolvedN,
        Torque SolvedMx,
        Torque SolvedMy)
    {
        this.Theta = Theta;
        this.NeutralAxisPoint = NeutralAxisPoint;
        // Stored unread, so building the result never runs the split; only the first read of
        // CrackedGeometries or IsTieState pays for it.
        _pieces = Pieces;
        this.EA = EA;
        this.Centroid = Centroid;
        this.EI_xx = EI_xx;
        this.EI_yy = EI_yy;
        this.EI_xy = EI_xy;
        this.Field = Field;
        this.Iterations = Iterations;
        this.NeutralAxisDepth = NeutralAxisDepth;
        this.SolvedN = SolvedN;
        this.SolvedMx = SolvedMx;
        this.SolvedMy = SolvedMy;
    }

    /// <summary>Orientation angle of the neutral axis.</summary>
    public Angle Theta { get; }

    /// <summary>The self-consistent neutral-axis location.</summary>
    public Point NeutralAxisPoint { get; }

    /// <summary>
    /// The post-crack geometry: the region the neutral axis splits the original into — the compressed portion plus
    /// any reinforcement that lies within it. <strong>Not</strong> the full <c>CPGeom</c> list passed to
    /// <see cref="CrackedSection.AnalyzeCracked"/>; reinforcement left in tension is excluded.
    /// </summary>
    /// <remarks>
    /// Deferred until first read: when this is populated from the engine it runs the (expensive, possibly
    /// convex-hulling) split, which is wasted work if you only want the stiffness. Later reads return the cached
    /// result, so the geometry and <see cref="IsTieState"/> are always consistent.
    /// </remarks>
    public List<CPGeom> CrackedGeometries => _pieces.Geometries;

    /// <remarks>The geometry-resolved stiffnesses — these come straight from the engine; no rebuild needed.</remarks>
    public Force EA { get; }

    /// <summary>
    /// The centroid the <see cref="EA"/>, <see cref="EI_xx"/>, <see cref="EI_yy"/>, and <see cref="EI_xy"/> values are
    /// taken about — that is, the centroid they are valid for. <strong>Not</strong> the neutral-axis anchor: that is
    /// <see cref="Field"/><c>.NeutralAxisPoint</c>, and the two may sit a gap apart. Hold the two together when reasoning
    /// about the moments at each, as <c>DesignForceResolver.ReportCrackedOverTheta</c> does.
    /// </summary>
    public Point Centroid { get; }

    /// <summary>Bending stiffness about the x axis through <see cref="Centroid"/>.</summary>
    public double EI_xx { get; }

    /// <summary>Bending stiffness about the y axis through <see cref="Centroid"/>.</summary>
    public double EI_yy { get; }

    /// <summary>Biaxial (product) bending stiffness about <see cref="Centroid"/>, ≈ 0 for a mirror-symmetric section.</summary>
    public double EI_xy { get; }

    /// <summary>The neutral-axis point stress field, letting the caller recover the different responses of both sides of the crack.</summary>
    public StressAnalysisResult Field { get; }

    /// <summary>Iterations the fixed-point solver used — a convergence diagnostic.</summary>
    public int Iterations { get; }

    /// <summary>
    /// True when the cracked geometry holds no concrete — the tie case, where the whole section is in tension and
    /// only reinforcement remains. Reinforcement survives the split unclipped, so an output of reinforcement alone
    /// is the expected tie result, not a lost section.
    /// </summary>
    public bool IsTieState => _pieces.IsTieState;

    /// <summary>
    /// The depth of the neutral axis.
    /// </summary>
    /// <remarks>
    /// The axial (<see cref="SolvedN"/>) and bending (<see cref="SolvedMx"/>, <see cref="SolvedMy"/>) components the
    /// solver settled on. Non-zero differences from the applied actions mean the solver converged within
    /// <see cref="CrackedSection.StressBalanceTolerance"/>, leaving a small residual.<br/>
    /// These — and <see cref="NeutralAxisDepth"/> — are the single source
    /// for the cracked tension-magnitude and moment projections in <c>DesignForceResolver.ReportCrackedOverTheta</c>,
    /// so that report and its cross-checks both read the converged balance rather than recomputing it.
    /// </remarks>
    public Length NeutralAxisDepth { get; }

    /// <summary>
    /// <inheritdoc cref="NeutralAxisDepth" path="/remarks" />
    /// </summary>
    public Force SolvedN { get; }

    /// <summary>
    /// <inheritdoc cref="NeutralAxisDepth" path="/remarks" />
    /// </summary>
    public Torque SolvedMx { get; }

    /// <summary>
    /// <inheritdoc cref="NeutralAxisDepth" path="/remarks" />
    /// </summary>
    public Torque SolvedMy { get; }

    public override string ToString()
    {
        // Interpolating CrackedGeometries and IsTieState forces the deferred split, so printing or
        // logging a result runs it once if nothing has yet. The list prints as its type name, not
        // its pieces.
        return $"{nameof(SelfConsistentCrackedResult)} {{ {nameof(Theta)} = {Theta}, {nameof(NeutralAxisPoint)} = {NeutralAxisPoint}, {nameof(CrackedGeometries)} = {CrackedGeometries}, {nameof(EA)} = {EA}, {nameof(Centroid)} = {Centroid}, {nameof(EI_xx)} = {EI_xx}, {nameof(EI_yy)} = {EI_yy}, {nameof(EI_xy)} = {EI_xy}, {nameof(Field)} = {Field}, {nameof(Iterations)} = {Iterations}, {nameof(IsTieState)} = {IsTieState}, {nameof(NeutralAxisDepth)} = {NeutralAxisDepth}, {nameof(SolvedN)} = {SolvedN}, {nameof(SolvedMx)} = {SolvedMx}, {nameof(SolvedMy)} = {SolvedMy} }}";
    }
}

/// <summary>
/// The cracked-section post-crack geometry, in whichever shape the engine is ready to give it.
/// </summary>
/// <remarks>
/// Lazy because the split can be expensive (it may need a convex hull) and is often not needed —
/// most callers only want the stiffness. Deferring only moves the work — the first
/// read does it, and later reads see the settled answer.
/// </remarks>
internal sealed class CrackedPieces
{
    private readonly Lazy<(List<CPGeom> Geometries, bool IsTieState)> _pieces;

    /// <summary>
    /// Private, so the only instances come from SplitWhenRead or Tie; IsKnownTie is false for the
    /// first and true for the second.
    /// </summary>
    private CrackedPieces(Func<(List<CPGeom> Geometries, bool IsTieState)> pieces, bool isKnownTie)
    {
        // ExecutionAndPublication runs the split at most once even under concurrent first reads,
        // so every reader gets the same list and tie flag. A factory that throws has its exception
        // cached and rethrown on every later read.
        _pieces = new Lazy<(List<CPGeom>, bool)>(pieces, LazyThreadSafetyMode.ExecutionAndPublication);
        // Kept outside the lazy value so callers can branch on a known tie without forcing the
        // split.
        IsKnownTie = isKnownTie;
    }

    /// <summary>Run the split no sooner than the first read — the normal, genuine-cracking case.</summary>
    public static CrackedPieces SplitWhenRead(
        Func<List<CPGeom>> split) => new(
        () =>
        {
            // Runs inside the lazy factory, on the thread that first reads Geometries or
            // IsTieState.
            var geometries = split();

            // An empty split has no concrete and so counts as a tie, the same as a split holding
            // only reinforcement.
            var isTieState = !geometries.Exists(g => g.Material is Concrete);

            return (geometries, isTieState); // sync with AnalyzeCrackedCore TieState case
        },
        false);

    /// <summary>
    /// A known tie: the geometry <em>is</em> the reinforcement, and there is no split to defer or to report wrongly.
    /// </summary>
    public static CrackedPieces Tie(List<CPGeom> reinforcement) =>
        new(() => (reinforcement, IsTieState: true), isKnownTie: true);

    /// <summary>
    /// True when this is a <see cref="Tie"/> — known without reading <see cref="Geometries"/>.
    /// </summary>
    public bool IsKnownTie { get; }

    /// <summary>
    /// Reading either property forces the split; both come from one cached tuple, so they always
    /// agree.
    /// </summary>
    public List<CPGeom> Geometries => _pieces.Value.Geometries;

    public bool IsTieState => _pieces.Value.IsTieState;
}

/// <summary>
/// A single applied force at a fixed location — one entry in the prestress point family.
/// </summary>
internal readonly record struct PrestressPointAction(Force Force, Point Location);
