/*
 * Holds one set of section quantities as a single mutable value, each with a UnitsNet unit: areas,
 * mass per unit length, a reference Point, Volume-typed first moments and moduli, second moments,
 * lengths and an Angle. Every quantity except the point is wrapped in either CalcInput or
 * CalcValue. Nothing here computes them; values arrive through the constructor or the setters.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Each positional parameter is taken over by an explicit property of the same name. The compiler
/// therefore generates no property of its own, but it still uses these properties in Deconstruct,
/// in the generated member-wise equality and in ToString. Because this is a struct, assignment
/// copies it, so setting a property on a copy leaves the original unchanged.
/// </summary>
public record struct GrossGeometricProperties(CalcInput<Area> Area, CalcValue<LinearDensity> Mass, Point ReferencePoint, CalcInput<Area> A_g, CalcInput<Volume> S_x_g, CalcInput<Volume> S_y_g, CalcInput<AreaMomentOfInertia> I_xx_g, CalcInput<AreaMomentOfInertia> I_yy_g, CalcInput<AreaMomentOfInertia> I_xy_g, CalcInput<Length> y_c, CalcInput<Length> x_c, CalcValue<Volume> S_x, CalcValue<Volume> S_y, CalcValue<AreaMomentOfInertia> I_xx, CalcValue<AreaMomentOfInertia> I_yy, CalcValue<AreaMomentOfInertia> I_xy, CalcInput<AreaMomentOfInertia> I_11, CalcInput<AreaMomentOfInertia> I_22, CalcInput<Angle> Phi, CalcInput<Length> c_top, CalcInput<Length> c_bot, CalcInput<Length> c_right, CalcInput<Length> c_left, CalcValue<Volume> W_xx_pos, CalcValue<Volume> W_xx_neg, CalcValue<Volume> W_yy_pos, CalcValue<Volume> W_yy_neg)
{
    /// <summary>
    /// The readonly getter lets the property be read on a readonly instance or through an in
    /// parameter without a defensive copy. The public setter lets any single entry be replaced
    /// after construction.
    /// </summary>
    public CalcInput<Area> Area { readonly get; set; } = Area;
    /// <summary>
    /// Typed as LinearDensity, so the value is a mass per unit length rather than a total mass.
    /// </summary>
    public CalcValue<LinearDensity> Mass { readonly get; set; } = Mass;
    public Point ReferencePoint { readonly get; set; } = ReferencePoint;
    public CalcInput<Area> A_g { readonly get; set; } = A_g;
    public CalcInput<Volume> S_x_g { readonly get; set; } = S_x_g;
    public CalcInput<Volume> S_y_g { readonly get; set; } = S_y_g;
    public CalcInput<AreaMomentOfInertia> I_xx_g { readonly get; set; } = I_xx_g;
    public CalcInput<AreaMomentOfInertia> I_yy_g { readonly get; set; } = I_yy_g;
    public CalcInput<AreaMomentOfInertia> I_xy_g { readonly get; set; } = I_xy_g;
    public CalcInput<Length> y_c { readonly get; set; } = y_c;
    public CalcInput<Length> x_c { readonly get; set; } = x_c;
    public CalcValue<Volume> S_x { readonly get; set; } = S_x;
    public CalcValue<Volume> S_y { readonly get; set; } = S_y;
    public CalcValue<AreaMomentOfInertia> I_xx { readonly get; set; } = I_xx;
    public CalcValue<AreaMomentOfInertia> I_yy { readonly get; set; } = I_yy;
    public CalcValue<AreaMomentOfInertia> I_xy { readonly get; set; } = I_xy;
    public CalcInput<AreaMomentOfInertia> I_11 { readonly get; set; } = I_11;
    public CalcInput<AreaMomentOfInertia> I_22 { readonly get; set; } = I_22;
    public CalcInput<Angle> Phi { readonly get; set; } = Phi;
    public CalcInput<Length> c_top { readonly get; set; } = c_top;
    public CalcInput<Length> c_bot { readonly get; set; } = c_bot;
    public CalcInput<Length> c_right { readonly get; set; } = c_right;
    public CalcInput<Length> c_left { readonly get; set; } = c_left;
    /// <summary>
    /// The _pos and _neg members are independent, so nothing ties one to the other, and equality
    /// and deconstruction treat each separately.
    /// </summary>
    public CalcValue<Volume> W_xx_pos { readonly get; set; } = W_xx_pos;
    public CalcValue<Volume> W_xx_neg { readonly get; set; } = W_xx_neg;
    public CalcValue<Volume> W_yy_pos { readonly get; set; } = W_yy_pos;
    public CalcValue<Volume> W_yy_neg { readonly get; set; } = W_yy_neg;
}
