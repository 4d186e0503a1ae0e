/*
 * Builds a hollow-core plank fixture and runs the beam's check catalogue on it. The plank is one
 * outer rectangle voided by six rectangular cores, with seven bars subtracted from the concrete
 * and added back as steel. Run reuses Beam's facts, overridden for a hollow-core slab.
 */
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Geometry.Shapes;
using ZalroNo.Section.DomainObjects.Materials;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.DesignCodes.Tests;

/// <summary>
/// A 1200 × 200 mm C45/55 hollow-core unit with six 150 × 120 mm rectangular cores (40 mm flanges; webs 50 at the
/// edges and 40 between, Σb_w = 300 mm) and seven Ø12 bars 30 mm above the soffit, unprestressed, built as ZalroNo.Section.Core's
/// SectionGeometryBuilder builds a plank (one voided outline, bars voided out of it).
/// </summary>
internal static class HollowCore
{
    /// <summary>
    /// Millimetres. The cores run from y = 40 to 160, so they are 120 mm tall and leave 40 mm
    /// flanges above and below.
    /// </summary>
    public const double Width = 1200, Height = 200, CoreWidth = 150, CoreBottom = 40, CoreTop = 160;
    /// <summary>
    /// Core lefts step by 190 mm, which leaves 40 mm webs between 150 mm cores. The outer webs are
    /// 50 mm: 0 to 50 and 1150 to 1200.
    /// </summary>
    public static readonly double[] CoreLefts = [50, 240, 430, 620, 810, 1000];

    private static Point P(double x, double y) => new(Length.FromMillimeters(x), Length.FromMillimeters(y));

    /// <summary>
    /// The ring closes by repeating its first point.
    /// </summary>
    private static BoundaryRing Rect(double x0, double y0, double x1, double y1) =>
        BoundaryRing.Create([P(x0, y0), P(x1, y0), P(x1, y1), P(x0, y1), P(x0, y0)]);

    /// <summary>
    /// Area 1200·200 − 6·150·120 = 132 000 mm². It feeds the gross area and the plank below.
    /// </summary>
    public static readonly VoidedOutline Outline = VoidedOutline.Create(Rect(0, 0, Width, Height),
        [.. CoreLefts.Select(x => Rect(x, CoreBottom, x + CoreWidth, CoreTop))]);

    /// <summary>
    /// Fcd(45, 1.0, 1.5) is 30 MPa, and Ec = 36 GPa gives n = 200/36 in the web-shear test.
    /// </summary>
    private static readonly Material Concrete = StandardMaterials.Concrete.Create(
        StandardMaterials.Concrete.Named("C45/55")!, Ec2_2004StressBlock.Fcd(Pressure.FromMegapascals(45), 1.0, 1.5),
        new ConcreteUlsBlock.Rectangular(0.8, 1.0, 0, new ConcreteUlsBlock.ParabolaRectangle(0.002, 0.0035, 2)),
        Pressure.FromGigapascals(36));

    public static readonly Lazy<ConcreteSection> Section = new(() =>
    {
        var steel = StandardMaterials.Reinforcement.Create(
            new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default), ColdWorkedCompressionSource.En1992, 1.15);
        // 113.1 mm² each (π·12²/4), all 30 mm above the soffit.
        CPGeom[] bars = [.. new[] { 25d, 215, 405, 595, 785, 975, 1175 }.Select(x =>
            CircularGeometry.Create(Area.FromSquareMillimeters(113.1), steel).ShiftSection(Length.FromMillimeters(x), Length.FromMillimeters(30)))];
        // The bar areas are cut from the concrete before the bars are appended, so concrete is
        // counted net of steel.
        return new ConcreteSection(new CompoundGeometry(
            [.. VoidSubtraction.Apply([VoidedOutlineGeometry.Create(Outline, Concrete)], bars), .. bars]));
    });

    /// <summary>
    /// The hollow-core fields are set first and the caller's function runs last. A caller can
    /// therefore still change any of them, for example the web-shear method.
    /// </summary>
    public static IReadOnlyList<DesignCheckResult> Run(IReadOnlyList<Case> cases, Func<ProjectFacts, ProjectFacts>? facts = null) =>
        Beam.Run(Section.Value, ConcreteGrade.CodeDerived("C45/55", 45), cases, f => (facts ?? (g => g))(f with
        {
            MemberType = MemberType.HollowCoreSlab,
            Shape = SectionShape.HollowCore,
            SectionHeight_mm = Height,
            GrossArea_mm2 = Outline.Area.SquareMillimeters,
            HollowCoreDepth = Length.FromMillimeters(Height),
            Plank = new Lazy<HollowCorePlank>(() => new HollowCorePlank(new ConcreteBody.Whole(Outline), Height, Width,
                new Const(Outline.Area.SquareMillimeters), [], [], Pressure.FromMegapascals(1860), Pressure.FromMegapascals(1640), false)),
        }));
}
