/*
 * Holds the solved end forces and end displacements of one beam element, and evaluates shear
 * force, bending moment, inclination and deflection at any local position along it. The
 * constructor unpacks a force vector and a displacement vector after rejecting any entry that is
 * not numeric. Each Get method starts from the left-end quantities. It then adds the effect of
 * each point load, point moment and trapezoidal load of the wrapped ElementWithLoads that lies
 * left of x. The four methods repeat the same load loops, and each method's terms are one
 * integration order above those of the previous one. Inclination and deflection are accumulated
 * multiplied by EI and divided by it only on return.
 */
namespace BeamEC2.StructuralAnalysis;

using System;
using System.Linq;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using Length = UnitsNet.Length;
using Moment = UnitsNet.Torque;
using Rotation = UnitsNet.Angle;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

public class ElementWithResults
{
    /// <summary>
    /// Source of the element's EI and of the point loads, point moments and trapezoidal loads read
    /// by every Get method.
    /// </summary>
    readonly ElementWithLoads _elementWithLoads;
    /// <summary>
    /// Both vectors are checked before any property is set, so a failing check creates no partially
    /// filled object; only indices 0 to 3 are read.
    /// </summary>
    public ElementWithResults(ElementWithLoads elementWithLoads, 
        Vector<double> memberEndForceVector, Vector<double> memberDisplacementVector)
    {
        // Check that all values in memberEndForceVector and memberDisplacementVector are IsNumeric
        if (memberEndForceVector.Any(x => !x.IsNumeric()))
        {
            throw new ArgumentException("Error in Member End Force Vector.");
        }

        if (memberDisplacementVector.Any(x => !x.IsNumeric()))
        {
            throw new ArgumentException("Error in Member Displacement Vector.");
        }

        _elementWithLoads = elementWithLoads;

        LeftNode = elementWithLoads.Element.LeftNode;
        RightNode = elementWithLoads.Element.RightNode;

        // Indices 0 and 2 hold end forces in newtons, and 1 and 3 hold end moments in
        // newton-metres; the displacement vector follows the same pattern in metres and radians.
        LeftReactionForce = memberEndForceVector[0].Newtons();
        LeftReactionMoment = memberEndForceVector[1].NewtonMeters();

        RightReactionForce = memberEndForceVector[2].Newtons();
        RightReactionMoment = memberEndForceVector[3].NewtonMeters();

        LeftDisplacement  = memberDisplacementVector[0].Meters();
        LeftRotation  = Rotation.FromRadians(memberDisplacementVector[1]);

        RightDisplacement = memberDisplacementVector[2].Meters();
        RightRotation = Rotation.FromRadians(memberDisplacementVector[3]);
    }

    public Node LeftNode { get; }
    public Node RightNode { get; }
    public Force LeftReactionForce { get; }
    public Force RightReactionForce { get; }
    public Moment LeftReactionMoment { get; }
    public Moment RightReactionMoment { get; }
    public Angle LeftRotation { get ; }
    public Angle RightRotation { get ; }
    public Length RightDisplacement { get; }
    public Length LeftDisplacement { get; }

    /// <summary>
    /// The result at x is the left reaction force minus every load applied between the left end and
    /// x.
    /// </summary>
    public Force GetShearForce(XKey xLocal)
    {
        var x = xLocal.X.Meters;
        double shearForce = LeftReactionForce.Newtons;
        foreach (var (springForce, position) in _elementWithLoads.PointLoads)
        {
            var px = position.Meters;
            var force2 = springForce.Newtons;
            // A load at x, within AlmostEqual tolerance, counts only for the Right section side,
            // so the two sides give the shear just before and just after the jump: a load at px =
            // 2 with x = 2 is excluded for Left and subtracted for Right.
            if (px < x || (px.AlmostEqual(x) &&
                           xLocal.SectionSide == SectionSide.Right))
            {
                shearForce += -force2;
            }
        }
        foreach (var (leftLoad, rightLoad, leftLoadPosition, rightLoadPosition) 
                 in _elementWithLoads.TrapezoidalLoads)
        {
            var w1 = leftLoad.NewtonsPerMeter;
            var w2 = rightLoad.NewtonsPerMeter;

            var pos1 = leftLoadPosition.Meters;
            var pos2 = rightLoadPosition.Meters;
            // Loads whose end lies before or at their start are skipped, which also keeps the
            // division by pos2 - pos1 away from zero.
            if (pos2 - pos1 < 0 || (pos2 - pos1).AlmostEqual(0))
            {
                continue;
            }
            // A trapezoidal load starting at or after x contributes nothing.
            if (x - pos1 > 0)
            {
                if (x-pos2 < 0)
                {
                    // x lies inside the load, so only the part from pos1 to x acts, with intensity
                    // rising from w1 by (w2 - w1) / (pos2 - pos1) per metre.
                    shearForce += -w1 * (x - pos1) + 
                                  -.5 * (w2 - w1) / (pos2 - pos1) * (x - pos1).Sqr();
                }
                else
                {
                    // x lies beyond the load: the in-span terms are differenced between x - pos1
                    // and x - pos2 and a (w2 - w1) term in x - pos2 is added, so the whole load
                    // from pos1 to pos2 is counted.
                    shearForce += -w1 * (x - pos1 - (x - pos2)) +
                                  -.5 * (w2 - w1) / (pos2 - pos1) * ((x - pos1).Sqr()-(x-pos2).Sqr()) +
                                  (w2 - w1) * (x - pos2);
                }
                
            }
        }
        return shearForce.Newtons();
    }
    
    public Moment GetMoment(XKey xLocal)
    {
        var x = xLocal.X.Meters;
        // The moment at x is the left reaction force times x, less the left end moment, plus each
        // load to the left of x times its lever arm.
        double moment = LeftReactionForce.Newtons * x 
                        -LeftReactionMoment.NewtonMeters;
        foreach (var (springForce, position) in _elementWithLoads.PointLoads)
        {
            var px = position.Meters;
            var force1 = springForce.Newtons;
            // A strict comparison is enough here because a point load at x has a zero lever arm,
            // so the section side makes no difference.
            if (x - px > 0)
            {
                moment += -force1 * (x - px);
            }
        }
        foreach (var (springMoment, position) in _elementWithLoads.PointMoments)
        {
            var px = position.Meters;
            // Point moments enter with reversed sign, and as with point loads in GetShearForce, a
            // moment at x counts only for the Right side, giving the jump in the moment diagram.
            var moment1 = -springMoment.NewtonMeters;
            if (px < x || (px.AlmostEqual(x) &&
                           xLocal.SectionSide == SectionSide.Right))
            {
                moment += moment1;
            }
        }
        foreach (var (leftLoad, rightLoad, leftLoadPosition, rightLoadPosition) 
                 in _elementWithLoads.TrapezoidalLoads)
        {
            var w1 = leftLoad.NewtonsPerMeter;
            var w2 = rightLoad.NewtonsPerMeter;

            var pos1 = leftLoadPosition.Meters;
            var pos2 = rightLoadPosition.Meters;
            // This is the same skip rule as in GetShearForce, written as pos1 > pos2.
            if (pos1 > pos2 || (pos2-pos1).AlmostEqual(0))
            {
                continue;
            }
            if (x - pos1 > 0)
            {
                if (x-pos2 < 0)
                {
                    // Each term is one order above its shear counterpart: the w1 coefficient
                    // becomes 1/2 and the slope coefficient 1/6.
                    moment += -w1/2 * (x - pos1).Sqr() + -1/6.0 * (w2 - w1) / (pos2 - pos1) * (x - pos1).Cub();
                }
                else
                {
                    moment += -w1/2 * ((x - pos1).Sqr()-(x-pos2).Sqr()) 
                               + -1/6.0 * (w2 - w1) / (pos2 - pos1) * ((x - pos1).Cub() - (x-pos2).Cub()) 
                               + (w2 - w1)/2 * (x - pos2).Sqr();
                }
                
            }
        }
        return moment.NewtonMeters();
    }
    
    public Angle GetInclination(XKey xLocal)
    {
        var x = xLocal.X.Meters;
        var EI = _elementWithLoads.Element.EI;
        // EI times the inclination is accumulated, starting from the left rotation scaled by EI.
        double inclination = LeftReactionForce.Newtons/2 * x.Sqr() 
                             - LeftReactionMoment.NewtonMeters * x + LeftRotation.Radians*EI;
        foreach (var (springForce, position) in _elementWithLoads.PointLoads)
        {
            var px = position.Meters;
            var force1 = springForce.Newtons;
            // Point loads and point moments cause no jump in inclination, so both use a strict
            // comparison with no section-side check.
            if (x - px > 0)
            {
                inclination += -force1/2 * (x - px).Sqr();
            }
        }
        foreach (var (springMoment, position) in _elementWithLoads.PointMoments)
        {
            var px = position.Meters;
            var moment1 = -springMoment.NewtonMeters;
            if (x - px > 0)
            {
                inclination += moment1 * (x - px);
            }
        }
        foreach (var (leftLoad, rightLoad, leftLoadPosition, rightLoadPosition) 
                 in _elementWithLoads.TrapezoidalLoads)
        {
            var w1 = leftLoad.NewtonsPerMeter;
            var w2 = rightLoad.NewtonsPerMeter;

            var pos1 = leftLoadPosition.Meters;
            var pos2 = rightLoadPosition.Meters;
            if (pos2 - pos1 < 0 || (pos2-pos1).AlmostEqual(0))
            {
                continue;
            }
            if (x - pos1 > 0)
            {
                if (x-pos2 < 0)
                {
                    // The coefficients move up again, to 1/6 for w1 and 1/24 for the slope term.
                    inclination += -w1/6 * (x - pos1).Cub() + -1/24.0 * (w2 - w1) / (pos2 - pos1) * (x - pos1).Qrtc();
                }
                else
                {
                    inclination += -w1/6 * ((x - pos1).Cub()-(x-pos2).Cub()) 
                                   + -1/24.0 * (w2 - w1) / (pos2 - pos1) * ((x - pos1).Qrtc() - (x-pos2).Qrtc()) 
                                   + (w2 - w1)/6 * (x - pos2).Cub();
                }
                
            }
        }
        // The sum is negated before dividing by EI, so at x = 0 the result equals LeftRotation
        // with reversed sign.
        return Rotation.FromRadians(-inclination / EI);
    }
    
    public Length GetDeflection(XKey xLocal)
    {
        var x = xLocal.X.Meters;
        var EI = _elementWithLoads.Element.EI;
        // The start value is the left displacement and rotation terms times EI, plus reaction
        // force and end moment terms one order above those in GetInclination.
        var deflectionTimesEI = LeftReactionForce.Newtons/6 * x.Cub() 
                                - LeftReactionMoment.NewtonMeters/2 * x.Sqr() 
                                + LeftRotation.Radians *x * EI + LeftDisplacement.Meters*EI;
        foreach (var (springForce, position) in _elementWithLoads.PointLoads)
        {
            var px = position.Meters;
            var force1 = springForce.Newtons;
            if (x - px > 0)
            {
                deflectionTimesEI += -force1/6 * (x - px).Cub();
            }
        }
        foreach (var (springMoment, position) in _elementWithLoads.PointMoments)
        {
            var px = position.Meters;
            var moment1 = -springMoment.NewtonMeters;
            if (x - px > 0)
            {
                deflectionTimesEI += moment1 / 2 * (x - px).Sqr();
            }
        }
        foreach (var (leftLoad, rightLoad, leftLoadPosition, rightLoadPosition) 
                 in _elementWithLoads.TrapezoidalLoads)
        {
            var w1 = leftLoad.NewtonsPerMeter;
            var w2 = rightLoad.NewtonsPerMeter;

            var pos1 = leftLoadPosition.Meters;
            var pos2 = rightLoadPosition.Meters;
            if (pos2 - pos1 < 0 || (pos2-pos1).AlmostEqual(0))
            {
                continue;
            }
            if (x - pos1 > 0)
            {
                if (x-pos2 < 0)
                {
                    // The coefficients 1/24 and 1/120 continue the sequences used for shear,
                    // moment and inclination.
                    deflectionTimesEI += -w1/24 * (x - pos1).Qrtc() + -1/120.0 * (w2 - w1) / (pos2 - pos1) * (x - pos1).Qntc();
                }
                else
                {
                    deflectionTimesEI += -w1/24 * ((x - pos1).Qrtc()-(x-pos2).Qrtc()) 
                                   + -1/120.0 * (w2 - w1) / (pos2 - pos1) * ((x - pos1).Qntc() - (x-pos2).Qntc()) 
                                   + (w2 - w1)/24 * (x - pos2).Qrtc();
                }
                
            }
        }
        // As in GetInclination, the sum is negated, so at x = 0 the result equals LeftDisplacement
        // with reversed sign.
        return Length.FromMeters(-deflectionTimesEI / EI);
    }
}
