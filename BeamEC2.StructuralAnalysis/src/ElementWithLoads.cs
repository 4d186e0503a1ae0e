/*
 * Computes the equivalent nodal force vector of one element from its point loads, point moments
 * and trapezoidal distributed loads. Each load first gets the end shears and moments of a beam
 * fully fixed at both ends. Those values are then adjusted for the end rigidity ratios, using the
 * same denominator as the element stiffness matrix. Results are summed into a 4-entry vector in
 * the element's local order: left vertical, left rotation, right vertical, right rotation.
 */
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public class ElementWithLoads
{
    public ElementWithLoads(
        Element element,
        IEnumerable<(Force pointLoad, Length position)> pointLoads,
        IEnumerable<(Torque pointMoment, Length position)> pointMoments,
        IEnumerable<(ForcePerLength qa, ForcePerLength qb, Length a, Length b)> trapezoidalLoads)
    {
        Element = element;
        PointLoads = pointLoads;
        PointMoments = pointMoments;
        TrapezoidalLoads = trapezoidalLoads;
        // Computed once, when the element is built. With no loads at all the vector is all zeros.
        FixedEndForceVector = AssembleFixedEndForceVector();
    }

    public Element Element { get; }
    public IEnumerable<(Force pointLoad, Length position)> PointLoads { get; }
    public IEnumerable<(Torque pointMoment, Length position)> PointMoments { get; }
    public IEnumerable<(ForcePerLength qa, ForcePerLength qb, Length a, Length b)> TrapezoidalLoads { get; }
    public Vector<double> FixedEndForceVector { get; }

    private Vector<double> AssembleFixedEndForceVector()
    {
        var fixedEndForceVector = DenseVector.Create(4, 0.0);
        var l = Element.Length.Meters;
        var rb = Element.LeftEndConnectionRigidityRatio;
        var re = Element.RightEndConnectionRigidityRatio;
        // Uses the raw ratios without the small-value substitution the stiffness matrix applies,
        // so both ends at zero give 12 here.
        var denominator = 12.0 - 8 * rb - 8 * re + 5 * rb * re;

        // a is measured from the left node and b from the right node. For p = 10 N at the middle
        // of l = 2 m, v1 = v2 = 5 N, m1 = 2.5 N·m and m2 = -2.5 N·m.
        foreach (var (pointLoad, position) in PointLoads)
        {
            var p = pointLoad.Newtons;
            var a = position.Meters;
            var b = l - position.Meters;
            var v1 = p * b.Sqr() / l.Cub() * (3 * a + b);
            var m1 = p * a * b.Sqr() / l.Sqr();
            var v2 = p * a.Sqr() / l.Cub() * (a + 3 * b);
            var m2 = -p * a.Sqr() * b / l.Sqr();

            // With rb = re = 1 the denominator is 1 and every (1 − ratio) factor vanishes, so the
            // four entries are exactly v1, m1, v2 and m2.
            fixedEndForceVector[0] +=
                v1 - 6 / (l * denominator) * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);

            fixedEndForceVector[1] += rb / denominator * ((4 - 3 * re) * m1 - 2 * (1 - re) * m2);
            fixedEndForceVector[2] +=
                v2 + 6 / (l * denominator) * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);

            fixedEndForceVector[3] += re / denominator * (-2 * (1 - rb) * m1 + (4 - 3 * rb) * m2);
        }

        foreach (var (pointMoment, position) in PointMoments)
        {
            // Its sign is flipped before use. The shears v1 and v2 come out equal and opposite,
            // because a pure moment adds no net vertical force.
            var m = -pointMoment.NewtonMeters;
            var a = position.Meters;
            var b = l - position.Meters;
            var v1 = -6 * m * a * b / l.Cub();
            var m1 = m * b / l.Sqr() * (b - 2 * a);
            var v2 = 6 * m * a * b / l.Cub();
            var m2 = m * a / l.Sqr() * (a - 2 * b);

            fixedEndForceVector[0] +=
                v1 - 6 / (l * denominator) * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);

            fixedEndForceVector[1] += rb / denominator * ((4 - 3 * re) * m1 - 2 * (1 - re) * m2);
            fixedEndForceVector[2] +=
                v2 + 6 / (l * denominator) * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);

            fixedEndForceVector[3] +=
                re / denominator * (-2 * (1 - rb) * m1 + (4 - 3 * rb) * m2);
        }

        foreach (var (qa, qb, a, b) in TrapezoidalLoads)
        {
            var qaValue = qa.NewtonsPerMeter;
            var qbValue = qb.NewtonsPerMeter;
            var aValue = a.Meters;
            // The load's end position is turned into its distance from the right node, so the
            // loaded length is l − aValue − bValue.
            var bValue = l - b.Meters;

            // For a uniform load q over the whole span (aValue = bValue = 0), the qa part gives
            // 7ql/20 and the qb part 3ql/20, adding up to ql/2.
            var v1 = qaValue * (l - aValue).Cub() / (20 * l.Cub()) *
                (7 * l + 8 * aValue - bValue * (3 * l + 2 * aValue) / (l - aValue) *
                 (1 + bValue / (l - aValue) + bValue.Sqr() / (l - aValue).Sqr()) +
                 2 * Math.Pow(bValue, 4) / (l - aValue).Cub())
                     + qbValue * (l - aValue).Cub() / (20 * l.Cub()) * ((3 * l + 2 * aValue) *
                                                                        (1 + bValue / (l - aValue) +
                                                                         bValue.Sqr() / (l - aValue).Sqr()) -
                                                                        bValue.Cub() / (l - aValue).Sqr() *
                                                                        (2 + (15 * l - 8 * bValue) / (l - aValue)));

            // Under the same full uniform load this gives ql²/12. With q = 12 N/m and l = 2 m, m1
            // = 4 N·m and v1 = 12 N.
            var m1 = qaValue * (l - aValue).Cub() / (60 * l.Sqr()) * (3 * (l + 4 * aValue) - bValue * (2 * l + 3 * aValue) / (l - aValue) *
                            (1 + bValue / (l - aValue) + bValue.Sqr() / (l - aValue).Sqr()) +
                            3 * Math.Pow(bValue, 4) / (l - aValue).Cub())
                     + qbValue * (l - aValue).Cub() / (60 * l.Sqr()) *
                     ((2 * l + 3 * aValue) *
                      (1 + bValue / (l - aValue) + bValue.Sqr() / (l - aValue).Sqr()) -
                      3 * bValue.Cub() / (l - aValue).Sqr() * (1 + (5 * l - 4 * bValue) / (l - aValue)));

            // Vertical equilibrium: the trapezoid's total load, the mean intensity times the
            // loaded length, minus the left shear. In the example that is 24 − 12 = 12 N.
            var v2 = (qaValue + qbValue)/2 * (l - aValue - bValue) - v1;

            // Moment equilibrium: the load's moment plus v1·l minus m1. In the example (2/6)(−48 −
            // 24) + 24 − 4 = −4 N·m, which is −m1, as for a symmetric load.
            var m2 = ((l - aValue - bValue) / 6 * (qaValue * (-2 * l + 2 * aValue - bValue)
                                                      - qbValue * (l - aValue + 2 * bValue))) +
                     v1 * l - m1;

            fixedEndForceVector[0] += v1 - 6 / l / denominator * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);
            fixedEndForceVector[1] += rb / denominator * ((4 - 3 * re) * m1 - 2 * (1 - re) * m2);
            fixedEndForceVector[2] += v2 + 6 / l / denominator * ((1 - rb) * (2 - re) * m1 + (1 - re) * (2 - rb) * m2);
            fixedEndForceVector[3] += re / denominator * (-2 * (1 - rb) * m1 + (4 - 3 * rb) * m2);
        }

        return fixedEndForceVector;
    }
}
