using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// The twisting a beam sheds to its supports when its gravity loads act beside its centreline,
/// with the beam restrained against torsion at the <see cref="TwoSupports"/>. Each load's torque
/// is the load scaled by its eccentricity; the part between the supports is shared between them
/// and the part beyond a support goes wholly to that support.
/// </summary>
public sealed class RestrainedTorsion
{
    private readonly TwoSupports _supports;
    /// <summary>
    /// The loads scaled by their eccentricities, in the same order as _loads.
    /// </summary>
    private readonly IReadOnlyList<BeamLoad> _torques;
    private readonly IReadOnlyList<EccentricLoad> _loads;

    private RestrainedTorsion(
        TwoSupports supports,
        IReadOnlyList<EccentricLoad> loads,
        IReadOnlyList<BeamLoad> torques,
        double left_kNm,
        double right_kNm
    )
    {
        _supports = supports;
        _torques = torques;
        _loads = loads;
        LeftRestraint_kNm = left_kNm;
        RightRestraint_kNm = right_kNm;
    }

    /// <summary>Whether any of the loads has its ledge's own arm to name as an analytic value.</summary>
    internal bool HasLedgeReaction => _loads.Any(load => load.Arm is not null);

    /// <summary>
    /// The downward forces that the linear loads on ledges put on the left or right ledge at
    /// <paramref name="x_m"/>; zero outside each load's extent.
    /// </summary>
    internal LedgeLoads LedgeReactionsAt(double x_m)
    {
        var reactions = LedgeLoads.None;
        foreach (var load in _loads)
        {
            // Only linear loads that carry an arm count. The extent is inclusive at both ends, so
            // a point exactly at Start_m or End_m still gets the load.
            if (load.Arm is not null
                && load.Load is BeamLoad.Linear linear
                && x_m >= linear.Start_m && x_m <= linear.End_m)
            {
                double kNPerM = linear.DownwardAt_kNPerM(x_m);
                // Negative eccentricity goes to the left ledge; zero or positive goes to the right
                // ledge.
                reactions = reactions.Plus(load.Eccentricity_m < 0
                    ? new(Left_kNPerM: kNPerM, Right_kNPerM: 0)
                    : new(Left_kNPerM: 0, Right_kNPerM: kNPerM), factor: 1);
            }
        }
        return reactions;
    }

    public double LeftRestraint_kNm { get; }
    public double RightRestraint_kNm { get; }

    /// <summary>The restrained torsion of <paramref name="loads"/> on <paramref name="supports"/>.</summary>
    public static RestrainedTorsion Solve(TwoSupports supports, IReadOnlyList<EccentricLoad> loads)
    {
        var torques = new List<BeamLoad>();
        // Torque per length is the load times its eccentricity. 20 kN/m at 0.15 m gives 3 kNm/m.
        torques.AddRange(loads.Select(load => load.Load.Scaled(load.Eccentricity_m)));

        double left_kNm = 0;
        double right_kNm = 0;
        foreach (var load in torques)
        {
            // Torque beyond a support can reach only that support, so it goes to it whole.
            if (load.Within(double.NegativeInfinity, supports.Left_m) is { } beforeLeft)
            {
                left_kNm += beforeLeft.Resultant_kN;
            }
            if (load.Within(supports.Left_m, supports.Right_m) is { } between)
            {
                // Torque between the supports is shared by the lever rule, as for the reactions in
                // DeterminateBeam.
                double toRight_kNm =
                    (between.MomentAboutLeftEnd_kNm - between.Resultant_kN * supports.Left_m) / supports.Span_m;
                right_kNm += toRight_kNm;
                left_kNm += between.Resultant_kN - toRight_kNm;
            }
            if (load.Within(supports.Right_m, double.PositiveInfinity) is { } beyondRight)
            {
                right_kNm += beyondRight.Resultant_kN;
            }
        }

        // Keeps the original loads for their arms and the scaled torques for the diagram.
        return new(supports, loads, torques, left_kNm, right_kNm);
    }

    /// <summary>
    /// The factored terms of each eccentric load's torsion just left or right of
    /// <paramref name="x_m"/>: for a load on a ledge a symbolic force (<c>"F"</c>) times its arm,
    /// otherwise a symbolic torque (<c>"T"</c>), each indexed by <paramref name="loadIndex"/> and
    /// the load's place in the list.
    /// </summary>
    internal IEnumerable<Expr> TermsAt(double x_m, bool rightOfCut, double factor, int loadIndex)
    {
        // Incremented before use, so parts are numbered from 1. Loads with no eccentricity still
        // advance it, so each index keeps the load's place in the list.
        int part = 0;
        foreach (var load in _loads)
        {
            part++;
            if (load.Eccentricity_m is 0)
            {
                continue;
            }
            var factorTerm = new Const(factor);
            if (load.Arm is { } arm)
            {
                // Solved with eccentricity 1 m, so the value in kNm equals the ledge force in kN.
                // The symbolic arm then restores the torque, and the factor is applied separately.
                var torque = Solve(_supports, [new EccentricLoad(load.Load, 1)]);
                double torque_kNm = rightOfCut ? torque.TorqueJustRightOf_kNm(x_m) : torque.TorqueJustLeftOf_kNm(x_m);
                yield return factorTerm * Expr.Var(
                    SymbolDef.Natural("F").Indexed(loadIndex).Indexed(part),
                    UnitsNet.Force.FromKilonewtons(torque_kNm),
                    UnitsNet.Units.ForceUnit.Newton
                ) with { Label = "load effect at the cut" } * arm;
            }
            else
            {
                // Each load is solved on its own, so each term is that load's share. By linearity
                // the terms sum to the whole torsion.
                var torque = Solve(_supports, [load]);
                double torque_kNm = rightOfCut ? torque.TorqueJustRightOf_kNm(x_m) : torque.TorqueJustLeftOf_kNm(x_m);
                yield return factorTerm * Expr.Var(
                    SymbolDef.Natural("T").Indexed(loadIndex).Indexed(part),
                    UnitsNet.Torque.FromKilonewtonMeters(torque_kNm),
                    UnitsNet.Units.TorqueUnit.NewtonMillimeter
                ) with { Label = "torque at the cut" };
            }
        }
    }

    /// <summary>
    /// Torsion just left of a support or a beam's own torque coupling at <paramref name="x_m"/>.
    /// </summary>
    public double TorqueJustLeftOf_kNm(double x_m) =>
        _supports.ForceLeftOfCut(LeftRestraint_kNm, RightRestraint_kNm, _torques, x_m, includeAtCut: false);

    /// <summary>...and just right.</summary>
    public double TorqueJustRightOf_kNm(double x_m) =>
        _supports.ForceLeftOfCut(LeftRestraint_kNm, RightRestraint_kNm, _torques, x_m, includeAtCut: true);
}
