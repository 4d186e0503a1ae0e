/*
 * Builds a 4×4 beam-element stiffness matrix whose ends may be only partly rigid, plus the
 * sub-matrix for the degrees of freedom left free. The constructor rejects elements with
 * non-positive or non-numeric EI or with almost no length, then fixes a local order (left
 * vertical, left rotation, right vertical, right rotation) used by every matrix here. It then
 * computes the full matrix from EI, the length in metres and the two end rigidity ratios. Last, it
 * copies the free rows and columns into the reduced matrix.
 */
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public class InvalidElementException : Exception
{
    public InvalidElementException(string message)
        : base(message)
    {
    }
}

public class Element
{
    public Element(
        Node leftNode,
        Node rightNode,
        double EI,
        double leftEndConnectionRigidityRatio,
        double rightEndConnectionRigidityRatio)
    {
        LeftNode = leftNode ?? throw new ArgumentNullException();
        RightNode = rightNode ?? throw new ArgumentNullException();

        // Any EI that is zero, negative or fails IsNumeric stops construction, so the stiffness
        // formulas never receive it.
        if (EI <= 0 || !EI.IsNumeric())
        {
            throw new InvalidElementException(
                $"The beam has no bending stiffness between x = {leftNode.X.Millimeters:0.#} mm and " +
                $"x = {rightNode.X.Millimeters:0.#} mm. Check the cross-section and reinforcement.");
        }

        // Right minus left, so a right node placed before the left node gives a negative length
        // and fails the same check below.
        Length = rightNode.X - leftNode.X;
        this.EI = EI;
        LeftEndConnectionRigidityRatio = leftEndConnectionRigidityRatio;
        RightEndConnectionRigidityRatio = rightEndConnectionRigidityRatio;

        if (Length < 0.001.Millimeters())
        {
            throw new InvalidElementException(
                $"Two points of the beam coincide at x = {leftNode.X.Millimeters:0.#} mm. " +
                "Move the supports so that every span has a length.");
        }

        // Positions 0 to 3 of this list are the local indices used by MemberStiffnessMatrix and by
        // the load vector in ElementWithLoads.
        DegreesOfFreedom = new List<IDegreeOfFreedom>
        {
            LeftNode.VerticalDof,
            LeftNode.RotationalDof,
            RightNode.VerticalDof,
            RightNode.RotationalDof
        };

        // Collect all the free DOF's of this element
        var globalFreeDegreesOfFreedom = new List<IDegreeOfFreedom>();
        // These local indices are added in the same order as the global list, so entry i of the
        // reduced matrix belongs to FreeDegreesOfFreedom[i].
        var localFreeDegreesOfFreedom = new List<int>();

        if (LeftNode.VerticalDof.IsFree)
        {
            globalFreeDegreesOfFreedom.Add(LeftNode.VerticalDof);
            localFreeDegreesOfFreedom.Add(0);
        }

        if (LeftNode.RotationalDof.IsFree)
        {
            globalFreeDegreesOfFreedom.Add(LeftNode.RotationalDof);
            localFreeDegreesOfFreedom.Add(1);
        }

        if (RightNode.VerticalDof.IsFree)
        {
            globalFreeDegreesOfFreedom.Add(RightNode.VerticalDof);
            localFreeDegreesOfFreedom.Add(2);
        }

        if (RightNode.RotationalDof.IsFree)
        {
            globalFreeDegreesOfFreedom.Add(RightNode.RotationalDof);
            localFreeDegreesOfFreedom.Add(3);
        }

        FreeDegreesOfFreedom = globalFreeDegreesOfFreedom;

        MemberStiffnessMatrix = AssembleMemberStiffnessMatrix(
            LeftEndConnectionRigidityRatio, RightEndConnectionRigidityRatio, EI, Length.Meters);

        // Must run after MemberStiffnessMatrix is assigned, because the reduction reads that
        // property.
        ReducedMemberStiffnessMatrix = AssembleReducedMemberStiffnessMatrix(localFreeDegreesOfFreedom);
    }

    public Node LeftNode { get; }
    public Node RightNode { get; }
    public Length Length { get; }
    public double EI { get; }
    public double LeftEndConnectionRigidityRatio { get; }
    public double RightEndConnectionRigidityRatio { get; }
    public IList<IDegreeOfFreedom> DegreesOfFreedom { get; }
    public IList<IDegreeOfFreedom> FreeDegreesOfFreedom { get; }
    
    public Matrix<double> MemberStiffnessMatrix { get; }
    
    public Matrix<double> ReducedMemberStiffnessMatrix { get; }

    /// <summary>
    /// Picks the free rows and columns out of the full matrix. For example, if the left vertical is
    /// fixed and the other three are free, the indices are [1, 2, 3] and entry [0,0] of the 3×3
    /// result is K[1,1]. The loop visits only the upper triangle and writes both halves, since the
    /// source is symmetric. Returns null when no degree of freedom is free.
    /// </summary>
    private Matrix<double>? AssembleReducedMemberStiffnessMatrix(IList<int> localFreeDegreesOfFreedom)
    {
        if (localFreeDegreesOfFreedom.Count == 0)
            return null;

        var reducedMemberStiffnessMatrix = DenseMatrix.Create(
            localFreeDegreesOfFreedom.Count,
            localFreeDegreesOfFreedom.Count,
            0);

        for (var row = 0; row < reducedMemberStiffnessMatrix.RowCount; row++)
        {
            for (var column = row; column < reducedMemberStiffnessMatrix.ColumnCount; column++)
            {
                var value = MemberStiffnessMatrix[localFreeDegreesOfFreedom[row], localFreeDegreesOfFreedom[column]];
                reducedMemberStiffnessMatrix[row, column] = value;
                reducedMemberStiffnessMatrix[column, row] = value;
            }
        }

        return reducedMemberStiffnessMatrix;
    }

    /// <summary>
    /// rb and re are end rigidity ratios, and L is in metres, so EI must use matching units. With
    /// rb = re = 1, t = 1, and the entries reduce to the fully fixed beam: K[0,0] = 12EI/L³, K[1,1]
    /// = 4EI/L and K[3,1] = 2EI/L.
    /// </summary>
    private static Matrix<double> AssembleMemberStiffnessMatrix(
        double rb, double re, double EI, double L)
    {
        // With both ratios at zero, every entry below would be zero. A tiny ratio keeps a small,
        // non-zero stiffness instead.
        if (Precision.AlmostEqual(rb, 0))
            rb = 0.0001;

        if (Precision.AlmostEqual(re, 0))
            re = 0.0001;

        var memberStiffnessMatrix = DenseMatrix.Create(4, 4, 0);

        // Common denominator of every entry. For ratios in [0, 1] it runs from 12 (both ends
        // pinned) down to 1 (both ends rigid).
        var t = 12 - 8 * rb - 8 * re + 5 * rb * re;

        memberStiffnessMatrix[0, 0] = 12 * (rb + re - rb * re) * EI / L.Cub() / t;
        memberStiffnessMatrix[1, 0] = 6 * rb * (2 - re) * EI / L.Sqr() / t;
        memberStiffnessMatrix[2, 0] = -12 * (rb + re - rb * re) * EI / L.Cub() / t;
        memberStiffnessMatrix[3, 0] = 6 * re * (2 - rb) * EI / L.Sqr() / t;

        memberStiffnessMatrix[1, 1] = 4 * rb * (3 - 2 * re) * EI / L / t;
        memberStiffnessMatrix[2, 1] = -6 * rb * (2 - re) * EI / L.Sqr() / t;
        memberStiffnessMatrix[3, 1] = 2 * rb * re * EI / L / t;

        memberStiffnessMatrix[2, 2] = 12 * (rb + re - rb * re) * EI / L.Cub() / t;
        memberStiffnessMatrix[3, 2] = -6 * re * (2 - rb) * EI / L.Sqr() / t;

        memberStiffnessMatrix[3, 3] = 4 * re * (3 - 2 * rb) * EI / L / t;

        foreach (var value in memberStiffnessMatrix.Values)
        {
            if (!value.IsNumeric())
            {
                Console.WriteLine("??");
            }
        }


        // Only the lower triangle and the diagonal were filled above, so the upper triangle is
        // copied from it to make the matrix symmetric.
        return memberStiffnessMatrix.MirrorLowerDiagonal();
    }

    public override string ToString()
    {
        return $"Element X0={LeftNode.X}, X1={RightNode.X}";
    }
}

public static class MatrixMixins
{
    /// <summary>
    /// Returns a new matrix in which each entry above the diagonal is replaced by its transposed
    /// partner below it. The input is left unchanged, and the result is square only if the input
    /// is.
    /// </summary>
    public static Matrix MirrorLowerDiagonal(this Matrix matrix)
    {
        var mirroredMatrix = DenseMatrix.Create(matrix.RowCount, matrix.ColumnCount, 0);
        matrix.CopyTo(mirroredMatrix);

        for (var row = 0; row < matrix.RowCount; row++)
        {
            for (var column = row + 1; column < matrix.ColumnCount; column++)
            {
                mirroredMatrix[row, column] = matrix[column, row];
            }
        }

        return mirroredMatrix;
    }
}
