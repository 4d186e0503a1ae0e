using System;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Represents a point force acting on a structural element at a specified depth.
/// </summary>
/// <param name="Force">The force applied at a specific point, represented as a step function expression.</param>
/// <param name="Depth">The depth from the top of the structure at which the force is applied, expressed as a Length.</param>
/// <param name="Index">
/// An optional index value indicating the position or order of the force, or null if no specific index is
/// required.
/// </param>
/// <remarks>
/// Use this type to model discrete forces that change at specific depths within a structural analysis. The
/// Force parameter should be constructed as a step function expression to accurately represent piecewise constant
/// forces across the element's depth.
/// </remarks>
internal sealed record PointForce(StepExpr Force, Length Depth, Int32? Index, Expr StrandArea);
