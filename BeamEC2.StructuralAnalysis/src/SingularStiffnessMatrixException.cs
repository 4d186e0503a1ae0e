/*
 * Exception type that only passes its message to the base Exception.
 */
namespace BeamEC2.StructuralAnalysis;
using System;

public class SingularStiffnessMatrixException : Exception
{
    public SingularStiffnessMatrixException(string message) : base(message)
    { }
}
