/*
 * Answers result queries for one load set by finding the element whose node range holds a global
 * position and passing that element a local coordinate. Positions outside every element return
 * zero. Node reactions add the end reactions of the elements that meet at the node, then subtract
 * the joint load stored at the node's DOF index. Each instance draws its own Id.
 */
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics.LinearAlgebra;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public class LoadSetCalculation : ILoadSetCalculation
{
    public Guid Id { get; } = Guid.NewGuid();
    private readonly IReadOnlyCollection<ElementWithResults> _elementResults;
    /// <summary>
    /// Joint loads, indexed by each DOF's Index, that are subtracted from the summed element end
    /// reactions.
    /// </summary>
    private readonly Vector<double> _jointLoadVector;

    public LoadSetCalculation(IReadOnlyCollection<ElementWithResults> elementResults, Vector<double> jointLoadVector)
    {
        _elementResults = elementResults;
        _jointLoadVector = jointLoadVector;
    }

    /// <summary>
    /// Returns the first element, in collection order, whose node range contains x inclusively
    /// under XKey comparison, or null if none does.
    /// </summary>
    private ElementWithResults? GetElement(XKey xGlobal)
    {
        return _elementResults.FirstOrDefault(elemWithResults =>
            xGlobal >= elemWithResults.LeftNode.X && xGlobal <= elemWithResults.RightNode.X);
    }

    public Force GetShearForce(XKey xGlobal)
    {
        ElementWithResults? element = GetElement(xGlobal);
        if (element is null) return Force.Zero;
        // Element-local coordinate, e.g. an element from 2 m to 5 m with x = 3 m gives 1 m.
        XKey relX = xGlobal - element.LeftNode.X;
        return element.GetShearForce(relX);
    }

    public Torque GetMoment(XKey xGlobal)
    {
        ElementWithResults? element = GetElement(xGlobal);
        if (element is null) return Torque.Zero;
        XKey relX = xGlobal - element.LeftNode.X;
        return element.GetMoment(relX);
    }

    public Angle GetInclination(XKey xGlobal)
    {
        ElementWithResults? element = GetElement(xGlobal);
        if (element is null) return Angle.Zero;
        XKey relX = xGlobal - element.LeftNode.X;
        return element.GetInclination(relX);
    }

    public Length GetDeflection(XKey xGlobal)
    {
        ElementWithResults? element = GetElement(xGlobal);
        if (element is null) return Length.Zero;
        XKey relX = xGlobal - element.LeftNode.X;
        return element.GetDeflection(relX);
    }

    /// <summary>
    /// The first node has no element to its left and the last node none to its right, so those
    /// sides stay zero; First and Last need a non-empty element list, and Equals is Node's default
    /// reference equality.
    /// </summary>
    public Force GetReactionForce(Node node)
    {
        Force left = Force.Zero, right = Force.Zero;
        if (!node.Equals(_elementResults.First().LeftNode))
        {
            left = GetElement(XKey.Left(node.X))?.RightReactionForce ?? Force.Zero;
        }
        if (!node.Equals(_elementResults.Last().RightNode))
        {
            right = GetElement(XKey.Right(node.X))?.LeftReactionForce ?? Force.Zero;
        }

        // E.g. left element right-end 10 kN, right element left-end 15 kN, joint load 5 kN gives
        // 20 kN.
        return left + right - _jointLoadVector[node.VerticalDof.Index].Newtons();
    }

    /// <summary>
    /// Same scheme as GetReactionForce, using element end moments and the joint load at the
    /// rotational DOF.
    /// </summary>
    public Torque GetReactionMoment(Node node)
    {
        Torque left = Torque.Zero, right = Torque.Zero;
        if (!node.Equals(_elementResults.First().LeftNode))
        {
            left = GetElement(XKey.Left(node.X))?.RightReactionMoment ?? Torque.Zero;
        }
        if (!node.Equals(_elementResults.Last().RightNode))
        {
            right = GetElement(XKey.Right(node.X))?.LeftReactionMoment ?? Torque.Zero;
        }

        return left + right - _jointLoadVector[node.RotationalDof.Index].NewtonMeters();
    }
}
