/*
 * Wraps an elastic result set and applies support moment redistribution over it. The constructor
 * turns each support's factor into a moment change just left and right of that support. Within
 * each span, moments get a change that varies linearly between the two adjacent supports, and
 * shear and reactions get the matching constant slope. Inclination and deflection pass through
 * unchanged, and positions or nodes outside the supports fall back to elastic values.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public class RedistributedLoadSetCalculation : ILoadSetCalculation
{
    private readonly ILoadSetCalculation _elastic;
    /// <summary>
    /// Assumed ordered by ascending X, since span lookup and interpolation take consecutive entries
    /// as span ends.
    /// </summary>
    private readonly IReadOnlyList<Node> _supportNodes;
    private readonly Torque[] _momentChangeLeftOfSupport;
    private readonly Torque[] _momentChangeRightOfSupport;

    /// <summary>
    /// supportMomentFactors needs one entry per support node, in the same order.
    /// </summary>
    public RedistributedLoadSetCalculation(
        ILoadSetCalculation elastic, 
        IReadOnlyList<Node> supportNodes,
        IReadOnlyList<double> supportMomentFactors)
    {
        _elastic = elastic;
        _supportNodes = supportNodes;
        _momentChangeLeftOfSupport = new Torque[supportNodes.Count];
        _momentChangeRightOfSupport = new Torque[supportNodes.Count];

        int supportCount = supportNodes.Count;
        int lastIndex = supportCount - 1;

        // Iterate over all supports, including the end nodes.
        for (int i = 0; i < supportCount; i++)
        {
            // E.g. a factor of 0.8 gives deltaF = -0.2; a factor of 1 gives no change.
            double deltaF = supportMomentFactors[i] - 1;
            Torque leftElasticMoment = 
                i == 0 ? Torque.Zero : elastic.GetMoment(XKey.Left(supportNodes[i].X));
            Torque rightElasticMoment =
                i == lastIndex ? Torque.Zero : elastic.GetMoment(XKey.Right(supportNodes[i].X));

            // Only interior supports count here; the outer side of an end support has a zero
            // moment, so each end scales its single inner moment.
            if (i > 0 && i < lastIndex && IsFreeToRotate(supportNodes[i]))
            {
                // Rotation is equally distributed, but the moment drop may be further
                // redistributed by another redistribution point.
                Torque momentChange = deltaF * (leftElasticMoment + rightElasticMoment) / 2;
                // E.g. left -100 kNm, right -120 kNm, deltaF -0.2 gives -0.2 * (-220) / 2 = +22
                // kNm on both sides.
                _momentChangeLeftOfSupport[i] = momentChange;
                _momentChangeRightOfSupport[i] = momentChange;
            }
            else
            {
                // Rotation is prevented, so the moment drop remains constant along
                // the span, unaffected by other redistribution points.
                _momentChangeLeftOfSupport[i] = deltaF * leftElasticMoment;
                _momentChangeRightOfSupport[i] = deltaF * rightElasticMoment;
            }
        }
    }
    
    public Torque GetMoment(XKey xGlobal)
    {
        Torque elasticMoment = _elastic.GetMoment(xGlobal);
        int spanIndex = GetSpanIndex(xGlobal);
        if (spanIndex < 0) return elasticMoment;
        Node leftNode = _supportNodes[spanIndex];
        Node rightNode = _supportNodes[spanIndex + 1];
        // Fraction along the span, 0 at the left support and 1 at the right; e.g. a 6 m span with
        // x = 3 m gives 0.5, adding half of a 22 kNm right-end change, 11 kNm, when the left end's
        // change is zero.
        double part = (xGlobal.X - leftNode.X) / (rightNode.X - leftNode.X);
        return elasticMoment + _momentChangeRightOfSupport[spanIndex] + part * 
            (_momentChangeLeftOfSupport[spanIndex + 1] - _momentChangeRightOfSupport[spanIndex]);
    }

    public Force GetShearForce(XKey xGlobal)
    {
        Force elasticShear = _elastic.GetShearForce(xGlobal);
        int spanIndex = GetSpanIndex(xGlobal);
        if (spanIndex < 0) return elasticShear;
        // The linear moment change has a constant slope, so the whole span gets the same shear
        // change.
        return elasticShear + GetShearChange(spanIndex);
    }

    public Force GetReactionForce(Node node)
    {
        Force elasticReactionForce = _elastic.GetReactionForce(node);
        int index = IndexOf(node);
        if (index < 0) return elasticReactionForce;
        // The shear change of the span to the right counts positively and that of the span to the
        // left negatively; end supports lack one of the two spans.
        Force left = index == 0 ? Force.Zero : GetShearChange(index - 1);
        Force right = index == _supportNodes.Count - 1 ? Force.Zero : GetShearChange(index);
        return elasticReactionForce + right - left;
    }

    public Torque GetReactionMoment(Node node)
    {
        Torque elasticReactionMoment = _elastic.GetReactionMoment(node);
        int index = IndexOf(node);
        if (index < 0) return elasticReactionMoment;
        // For a free-rotating interior support both changes are equal and cancel.
        return elasticReactionMoment + _momentChangeLeftOfSupport[index] - _momentChangeRightOfSupport[index];
    }

    public Angle GetInclination(XKey xGlobal)
    {
        // No correction possible: return the original value.
        return _elastic.GetInclination(xGlobal);
    }

    public Length GetDeflection(XKey xGlobal)
    {
        // No correction possible: return the original value.
        return _elastic.GetDeflection(xGlobal);
    }

    private Force GetShearChange(int span)
    {
        Length spanLength = _supportNodes[span + 1].X - _supportNodes[span].X;
        Torque moment = _momentChangeLeftOfSupport[span + 1] - _momentChangeRightOfSupport[span];
        // Slope of the moment change, e.g. 22 kNm over 6 m gives about 3.67 kN.
        return (moment.NewtonMeters / spanLength.Meters).Newtons();
    }

    private int GetSpanIndex(XKey xGlobal)
    {
        // Returns the first span, in support order, whose closed range contains x, or -1 outside
        // all spans.
        for (int i = 0; i < _supportNodes.Count - 1; i++)
        {
            if (xGlobal < _supportNodes[i].X || xGlobal > _supportNodes[i + 1].X) continue;
            return i;
        }

        return -1;
    }

    /// <summary>
    /// Matches by reference, so the node must be the same instance as in the support list; -1 if
    /// absent.
    /// </summary>
    private int IndexOf(Node node)
    {
        return _supportNodes
            .Select((n, i) => (Node: n, Index: i))
            .Where(x => x.Node == node)
            .Select(x => x.Index)
            .DefaultIfEmpty(-1)
            .First();
    }

    private static bool IsFreeToRotate(Node node)
    {
        // A null stiffness means the rotation is constrained, and a nonzero stiffness is a spring;
        // only an exact zero stiffness counts as free to rotate.
        if (!node.RotationalDof.IsFree) return false;
        return node.RotationalDof.RotationalStiffness.Value == 0;
    }
}
