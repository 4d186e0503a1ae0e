/*
 * Carries the state passed along a chain of stage steps: the strain plane and deformation, tendon
 * and rebar stresses at the start and at present (with separate nested arrays for later rebar
 * groups), concrete stress increments, opening values and slopes, and the set of cracked concrete
 * indices. Apart from the two internal double arrays, every member is immutable, and CrackedIn
 * builds a new state instead of changing this one. CrackedFace names a cracked top or bottom face
 * of one concrete part.
 */
using System.Collections.Immutable;
using System.Linq;

using UnitsNet;

using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Stress of one tendon layer together with its bond condition.
/// </summary>
public sealed record TendonLayerState(CalcValue<Pressure> Stress, TendonBond Bond);

public sealed record ChainState
{
    private readonly StrainPlaneByPart _plane;
    private readonly StageDeformation _deformation;
    private readonly ImmutableArray<TendonLayerState> _tendonsAtStart;
    private readonly ImmutableArray<TendonLayerState> _tendons;
    private readonly ImmutableArray<double> _rebarStresses_MPa;
    private readonly ImmutableArray<double> _rebarAtStart_MPa;
    private readonly ImmutableArray<ImmutableArray<double>> _laterRebarStresses_MPa;
    private readonly ImmutableArray<ImmutableArray<double>> _laterRebarAtStart_MPa;
    private readonly ImmutableArray<ConcreteStressIncrement> _increments;
    /// <summary>
    /// Plain arrays, unlike the other fields. The internal properties return the same instance, so
    /// any write through them changes this state.
    /// </summary>
    private readonly double[] _openingValues;
    private readonly double[] _openingSlopes;
    private readonly ImmutableHashSet<int> _crackedConcretes;
    private readonly DifferentialHistory? _differential;

    internal ChainState(
        StrainPlaneByPart plane,
        ImmutableArray<TendonLayerState> tendonsAtStart,
        ImmutableArray<TendonLayerState> tendons,
        ImmutableArray<double> rebarStresses_MPa,
        ImmutableArray<double> rebarAtStart_MPa,
        ImmutableArray<ImmutableArray<double>> laterRebarStresses_MPa,
        ImmutableArray<ImmutableArray<double>> laterRebarAtStart_MPa,
        ImmutableArray<ConcreteStressIncrement> increments,
        double[] openingValues,
        double[] openingSlopes,
        ImmutableHashSet<int> crackedConcretes,
        DifferentialHistory? differential,
        StageDeformation deformation)
    {
        _plane = plane;
        _tendonsAtStart = tendonsAtStart;
        _tendons = tendons;
        _rebarStresses_MPa = rebarStresses_MPa;
        _rebarAtStart_MPa = rebarAtStart_MPa;
        _laterRebarStresses_MPa = laterRebarStresses_MPa;
        _laterRebarAtStart_MPa = laterRebarAtStart_MPa;
        _increments = increments;
        _openingValues = openingValues;
        _openingSlopes = openingSlopes;
        _crackedConcretes = crackedConcretes;
        _differential = differential;
        _deformation = deformation;
    }

    public StrainPlaneByPart Plane => _plane;

    public StageDeformation Deformation => _deformation;

    public ImmutableArray<TendonLayerState> TendonsAtStart => _tendonsAtStart;

    public ImmutableArray<TendonLayerState> Tendons => _tendons;

    public ImmutableArray<double> RebarStresses_MPa => _rebarStresses_MPa;

    public ImmutableArray<double> RebarAtStart_MPa => _rebarAtStart_MPa;

    public ImmutableArray<ImmutableArray<double>> LaterRebarStresses_MPa => _laterRebarStresses_MPa;

    public ImmutableArray<ImmutableArray<double>> LaterRebarAtStart_MPa => _laterRebarAtStart_MPa;

    public ImmutableArray<ConcreteStressIncrement> Increments => _increments;

    internal double[] OpeningValues => _openingValues;

    internal double[] OpeningSlopes => _openingSlopes;

    public ImmutableHashSet<int> CrackedConcretes => _crackedConcretes;

    internal DifferentialHistory? Differential => _differential;

    /// <summary>
    /// Adds each increment's stress at height y_m. With no increments the sum is 0.
    /// </summary>
    public double ConcreteStressAt_MPa(double y_m) =>
        Increments.Sum(increment => increment.Field.StressAt_MPa(y_m));

    /// <summary>
    /// Union keeps the indices already cracked and merges duplicates. For example, {0} joined with
    /// {0, 2} gives {0, 2}. The opening arrays are cloned, so writes to the new state's arrays
    /// leave this one unchanged. The differential history is passed through its own Copy().
    /// </summary>
    internal ChainState CrackedIn(ImmutableHashSet<int> crackedConcretes) =>
        new(Plane, TendonsAtStart, Tendons,
            RebarStresses_MPa, RebarAtStart_MPa, LaterRebarStresses_MPa, LaterRebarAtStart_MPa, Increments,
            (double[])OpeningValues.Clone(), (double[])OpeningSlopes.Clone(),
            CrackedConcretes.Union(crackedConcretes), Differential?.Copy(), Deformation);

    /// <summary>
    /// Same summation as ConcreteStressAt_MPa, read through each field's stress for the later part
    /// index.
    /// </summary>
    public double LaterConcreteStressAt_MPa(int later, double y_m) =>
        Increments.Sum(increment => increment.Field.LaterStressAt_MPa(later, y_m));
}

public abstract record CrackedFace
{
    /// <summary>
    /// A private constructor means only the nested records can derive, so Top and Bottom are the
    /// only cases.
    /// </summary>
    private CrackedFace()
    {
    }

    /// <summary>
    /// ConcreteIndex selects the concrete part and defaults to 0.
    /// </summary>
    public sealed record Top(int ConcreteIndex = 0) : CrackedFace;
    public sealed record Bottom(int ConcreteIndex = 0) : CrackedFace;
}
