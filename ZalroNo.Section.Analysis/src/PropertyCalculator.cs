using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Calculates section properties for cross-sections with combined materials
/// </summary>
public static class PropertyCalculator
{
    // Conversion factors from the SI base units returned by the section calculator to the
    // millimetre and kilonewton based units used by the expressions below.
    private const double M_TO_MM = 1000.0;        // metres → millimetres
    private const double M2_TO_MM2 = 1_000_000.0; // m^2 → mm^2
    private const double M3_TO_MM3 = 1_000_000_000.0; // m^3 → mm^3
    private const double M4_TO_MM4 = 1_000_000_000_000.0; // m^4 → mm^4
    private const double N_TO_KN = 0.001;         // N → kN
    /// <summary>
    /// 1 N·m is 0.001 kN times 1000 mm, so the factor is exactly 1: 5 N·m stays 5 kN·mm.
    /// </summary>
    private const double NM_TO_KNMM = 1.0;        // N·m → kN·mm
    /// <summary>
    /// 1 N·m² is 0.001 kN times 10⁶ mm², so 2.5 N·m² becomes 2500 kN·mm².
    /// </summary>
    private const double NM2_TO_KNMM2 = 1000.0;   // N·m² → kN·mm²

    /// <summary>
    /// Calculates geometric properties only (area, first moments, second moments, principal moments, section moduli)
    /// </summary>
    public static GrossGeometricProperties CalculateGeometricProperties(
        IReadOnlyCollection<CPGeom> geometries,
        Point referencePoint,
        CompoundGeometry compoundGeometry)
    {
        // The section calculator returns m², m³ and m⁴ values
        var (area, sx, sy) = SectionPropertyCalculator.CalculateGeometricFirstMoments(geometries);
        // Global moments are taken about the coordinate origin and are shifted to the reference
        // point below.
        var (ixx, iyy, ixy) = SectionPropertyCalculator.CalculateGeometricGlobalSecondMoments(geometries);
        
        // Calculate mass per length from element areas and densities
        NamedExpr massExpr = BuildMassExpr(geometries);
        
        // Calculate neutral axis parallel-axis properties
        double xc = referencePoint.X.Millimeters;
        // The reference point is taken in millimetres, so it matches the converted section values
        // below.
        double yc = referencePoint.Y.Millimeters;
        
        // Convert m² → mm²
        var ax = Expr.Var("A", area * M2_TO_MM2, "mm²") with { Label = "gross section area" };
        // Convert m³ → mm³
        var sxlVar = Expr.Var("S_{x,g}", sx * M3_TO_MM3, "mm³") with { Label = "first moment about global x" };
        var sylVar = Expr.Var("S_{y,g}", sy * M3_TO_MM3, "mm³") with { Label = "first moment about global y" };
        // Convert m⁴ → mm⁴
        var ixxVar = Expr.Var("I_{xx,g}", ixx * M4_TO_MM4, "mm⁴") with { Label = "second moment about global x" };
        var iyyVar = Expr.Var("I_{yy,g}", iyy * M4_TO_MM4, "mm⁴") with { Label = "second moment about global y" };
        var ycVar = Expr.Var("y_c", yc, "mm") with { Label = "reference point y-coordinate" };
        var xcVar = Expr.Var("x_c", xc, "mm") with { Label = "reference point x-coordinate" };
        var ixymVar = Expr.Var("I_{xy,g}", ixy * M4_TO_MM4, "mm⁴") with { Label = "global product of inertia" };

        // This is the first moment about an axis through the reference point. It is zero when the
        // reference point is the centroid.
        var sx_naExpr = new NamedExpr("S_x", sxlVar - ax * ycVar, "mm³");
        var sy_naExpr = new NamedExpr("S_y", sylVar - ax * xcVar, "mm³");
        // This is the parallel-axis shift to an arbitrary reference point. When y_c is the
        // centroid it reduces to I_g − A·y_c². Example: A = 100, S_g = 1000, y_c = 10, I_g = 20000
        // gives 20000 − 20000 + 10000 = 10000 mm⁴.
        var ixx_naExpr = new NamedExpr("I_{xx}", ixxVar - new Const(2.0, null) * ycVar * sxlVar + Expr.Pow(ycVar, 2) * ax, "mm⁴");
        var iyy_naExpr = new NamedExpr("I_{yy}", iyyVar - new Const(2.0, null) * xcVar * sylVar + Expr.Pow(xcVar, 2) * ax, "mm⁴");
        // The centroidal product of inertia, I_g − x·S_x − y·S_y + x·y·A. It stays unwrapped so
        // that the snap check below can evaluate it before it is named.
        Expr ixyBase = ixymVar - xcVar * sxlVar - ycVar * sylVar + xcVar * ycVar * ax;

        // Near the centroid the parallel-axis sum cancels terms of magnitude A·d², so the product of
        // inertia of a symmetric section can come out as rounding noise instead of zero, which would
        // distort the principal-axis angle below. When the value is below 10⁻¹⁰ of the larger second
        // moment, the global product of inertia is shifted by that residual so that the centroidal
        // value evaluates to zero.
        double maxMoment = Math.Max(Math.Abs(ixx_naExpr.Evaluate()), Math.Abs(iyy_naExpr.Evaluate()));
        if (maxMoment > 0.0 && Math.Abs(ixyBase.Evaluate()) < 1e-10 * maxMoment)
        {
            ixymVar = Expr.Var(
                    "I_{xy,g}", ixy * M4_TO_MM4 - ixyBase.Evaluate(), "mm⁴") with
                { Label = "global product of inertia" };
            // The previous ixyBase was built from the previous variable, so it is rebuilt here.
            // The returned global Ixy then also carries the shifted value, and the report stays
            // consistent with I_xy = 0.
            ixyBase = ixymVar - xcVar * sxlVar - ycVar * sylVar + xcVar * ycVar * ax;
        }
        var ixy_naExpr = new NamedExpr("I_{xy}", ixyBase, "mm⁴");

        // Calculate principal moments from these (mm⁴ values, converted in the variable setup)
        (double i11, double i22, UnitsNet.Angle principalAngle) = 
            SectionPropertyCalculator.CalculatePrincipalMoments(ixx_naExpr.Evaluate(), iyy_naExpr.Evaluate(), ixy_naExpr.Evaluate());
        Var i11Var = Expr.Var("I_{11}", i11, "mm⁴") with { Label = "major principal second moment" };
        Var i22Var = Expr.Var("I_{22}", i22, "mm⁴") with { Label = "minor principal second moment" };
        Var anglevar = Expr.Var(
            "\\phi", principalAngle.Radians, "rad") with
            { Label = "principal axis angle" };

        // Fibre distances are measured from the reference point over the outer extents of the
        // compound geometry. They are not measured from individual parts.
        var (xMin, xMax, yMin, yMax) = compoundGeometry.GetExtents();
        // This is a UnitsNet Length difference, so it is converted to millimetres only afterwards.
        var yc_top = yMax - referencePoint.Y;
        var yc_bottom = referencePoint.Y - yMin;
        var xc_right = xMax - referencePoint.X;
        var xc_left = referencePoint.X - xMin;
        
        var cyTop_mm = yc_top.Millimeters;
        var cyBot_mm = yc_bottom.Millimeters;
        var cxRight_mm = xc_right.Millimeters;
        var cxLeft_mm = xc_left.Millimeters;
        
        var cyTopVarExpr = Expr.Var("c_{top}", cyTop_mm, "mm") with { Label = "reference to top fibre" };
        var cyBotVarExpr = Expr.Var("c_{bot}", cyBot_mm, "mm") with { Label = "reference to bottom fibre" };
        var cxRightVarExpr = Expr.Var("c_{right}", cxRight_mm, "mm") with { Label = "reference to right fibre" };
        var cxLeftVarExpr = Expr.Var("c_{left}", cxLeft_mm, "mm") with { Label = "reference to left fibre" };

        // When the reference point lies on or beyond an extreme fibre, the fibre distance is not
        // positive and dividing by it has no meaning; the section modulus is then the constant 0.
        var wxxposExpr = new NamedExpr("W_{xx,+}", cyTop_mm > 0.0 ? ixx_naExpr / cyTopVarExpr : new Const(0.0, null), "mm³");
        var wxxnegExpr = new NamedExpr("W_{xx,-}", cyBot_mm > 0.0 ? ixx_naExpr / cyBotVarExpr : new Const(0.0, null), "mm³");
        var wyyposExpr = new NamedExpr("W_{yy,+}", cxRight_mm > 0.0 ? iyy_naExpr / cxRightVarExpr : new Const(0.0, null), "mm³");
        var wyynegExpr = new NamedExpr("W_{yy,-}", cxLeft_mm > 0.0 ? iyy_naExpr / cxLeftVarExpr : new Const(0.0, null), "mm³");
        
        // Area and A_g wrap the same area variable.
        return new GrossGeometricProperties(
            Area: new CalcInput<UnitsNet.Area>(ax, UnitsNet.Units.AreaUnit.SquareMillimeter),
            Mass: new CalcValue<UnitsNet.LinearDensity>(massExpr, UnitsNet.Units.LinearDensityUnit.KilogramPerMeter),
            ReferencePoint: referencePoint,
            A_g: new CalcInput<UnitsNet.Area>(ax, UnitsNet.Units.AreaUnit.SquareMillimeter),
            S_x_g: new CalcInput<UnitsNet.Volume>(sxlVar, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            S_y_g: new CalcInput<UnitsNet.Volume>(sylVar, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            I_xx_g: new CalcInput<UnitsNet.AreaMomentOfInertia>(
                ixxVar, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_yy_g: new CalcInput<UnitsNet.AreaMomentOfInertia>(
                iyyVar, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_xy_g: new CalcInput<UnitsNet.AreaMomentOfInertia>(
                ixymVar, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            y_c: new CalcInput<UnitsNet.Length>(ycVar, UnitsNet.Units.LengthUnit.Millimeter),
            x_c: new CalcInput<UnitsNet.Length>(xcVar, UnitsNet.Units.LengthUnit.Millimeter),
            S_x: new CalcValue<UnitsNet.Volume>(sx_naExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            S_y: new CalcValue<UnitsNet.Volume>(sy_naExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            I_xx: new CalcValue<UnitsNet.AreaMomentOfInertia>(ixx_naExpr, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_yy: new CalcValue<UnitsNet.AreaMomentOfInertia>(iyy_naExpr, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_xy: new CalcValue<UnitsNet.AreaMomentOfInertia>(ixy_naExpr, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_11: new CalcInput<UnitsNet.AreaMomentOfInertia>(
                i11Var, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            I_22:  new CalcInput<UnitsNet.AreaMomentOfInertia>(
                i22Var, UnitsNet.Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth),
            Phi:   new CalcInput<UnitsNet.Angle>(anglevar, UnitsNet.Units.AngleUnit.Radian),
            
            c_top: new CalcInput<UnitsNet.Length>(cyTopVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_bot: new CalcInput<UnitsNet.Length>(cyBotVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_right: new CalcInput<UnitsNet.Length>(cxRightVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_left: new CalcInput<UnitsNet.Length>(cxLeftVarExpr, UnitsNet.Units.LengthUnit.Millimeter),

            W_xx_pos: new CalcValue<UnitsNet.Volume>(wxxposExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            W_xx_neg: new CalcValue<UnitsNet.Volume>(wxxnegExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            W_yy_pos: new CalcValue<UnitsNet.Volume>(wyyposExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter),
            W_yy_neg: new CalcValue<UnitsNet.Volume>(wyynegExpr, UnitsNet.Units.VolumeUnit.CubicMillimeter)
        );
    }
    
    /// <summary>
    /// Builds the gross mass expression m (kg/m).
    /// Areas are converted to square metres, so the densities multiply directly.
    /// A single concrete group yields A · ρ_c plus factorised surcharges A · (ρ − ρ_c); several
    /// concrete groups, or none, sum plain density terms A · ρ.
    /// </summary>
    private static NamedExpr BuildMassExpr(
        IReadOnlyCollection<CPGeom> geometries)
    {
        // Concrete is grouped by material instance, so two concrete materials with equal density
        // still form two groups and send the section to the multi-group branch. Groups whose
        // summed area is not positive are dropped.
        var concreteGroups = geometries
            .Where(g => g.Material is Concrete)
            .GroupBy(g => g.Material)
            .Select(grp => (rho: grp.Key.Density.KilogramsPerCubicMeter, area: grp.Sum(g => g.Area.SquareMillimeters)))
            .Where(g => g.area > 0)
            .ToList();

        // Tendons are grouped by density value, so different strand materials with the same
        // density merge into one term.
        var steelGroups = geometries
            .Where(g => g.Material is SteelStrand)
            .GroupBy(g => g.Material.Density.KilogramsPerCubicMeter)
            .Select(grp => (rho: grp.Key, area: grp.Sum(g => g.Area.SquareMillimeters)))
            .Where(g => g.area > 0)
            .ToList();

        var rebarGroups = geometries
            .Where(g => g.Material is Steel && g.Material is not SteelStrand)
            .GroupBy(g => g.Material.Density.KilogramsPerCubicMeter)
            .Select(grp => (rho: grp.Key, area: grp.Sum(g => g.Area.SquareMillimeters)))
            .Where(g => g.area > 0)
            .ToList();

        // Every geometry counts here, whatever its material. The single-concrete branch charges
        // this whole area at ρ_c and then corrects the steel areas through the (ρ − ρ_c)
        // surcharges.
        double totalAreaMm2 = geometries.Sum(g => g.Area.SquareMillimeters);
        double totalAreaM2 = totalAreaMm2 * 1e-6;

        Expr Combine(Expr concreteCore, IReadOnlyList<Expr> surcharges)
        {
            if (surcharges.Count == 0) return concreteCore;
            Expr sum = new StepExpr(
                SymbolDef.Simple("m", "c"), concreteCore,
                "Concrete self-weight", "kg/m");
            foreach (Expr s in surcharges)
                sum = sum + s;
            return sum;
        }

        // Only exactly one concrete group takes the factorised form.
        if (concreteGroups.Count == 1)
        {
            // Example: A = 0.5 m², ρ_c = 2500, A_s = 0.002 m², ρ_s = 7850 gives 1250 + 0.002·5350
            // = 1260.7 kg/m. That equals A_c·ρ_c + A_s·ρ_s when A is the concrete area plus the
            // steel area.
            double rhoC = concreteGroups[0].rho;
            var aVar = Expr.Var("A", totalAreaM2, "m²") with { Label = "gross section area" };
            var rhoCVar = Expr.Var("ρ_c", rhoC, "kg/m³") with { Label = "concrete density" };

            var concreteTerm = aVar * rhoCVar;

            var s = new List<Expr>(2);

            var rebarStep = BuildSurchargeStep(rebarGroups, rhoCVar,
                "A_s", "reinforcement area", "ρ_s", "reinforcement density",
                "m", "s", "Reinforcement surcharge");
            if (rebarStep is not null) s.Add(rebarStep);

            var steelStep = BuildSurchargeStep(steelGroups, rhoCVar,
                "A_p", "tendon area", "ρ_p", "tendon density",
                "m", "p", "Prestressing surcharge");
            if (steelStep is not null) s.Add(steelStep);

            return new NamedExpr("m", Combine(concreteTerm, s), "kg/m");
        }

        // With several concrete groups, or none, there is no single ρ_c to subtract. Each concrete
        // area is therefore charged at its own density, and the steel at full density rather than
        // as a surcharge.
        Expr mCore = BuildPlainSum(concreteGroups
            .Select((g, i) => (SymbolDef.Natural("A_c").Indexed(concreteGroups.Count == 1 ? null : i + 1),
                SymbolDef.Natural("ρ_c").Indexed(concreteGroups.Count == 1 ? null : i + 1),
                g.area, g.rho))
            .ToList(), "concrete area", "concrete density");

        var plainSurcharges = new List<Expr>(2);

        var rebarPlain = BuildPlainSurchargeStep(rebarGroups,
            "A_s", "reinforcement area", "ρ_s", "reinforcement density",
            "m", "s", "Reinforcement");
        if (rebarPlain is not null) plainSurcharges.Add(rebarPlain);

        var steelPlain = BuildPlainSurchargeStep(steelGroups,
            "A_p", "tendon area", "ρ_p", "tendon density",
            "m", "p", "Prestressing");
        if (steelPlain is not null) plainSurcharges.Add(steelPlain);

        return new NamedExpr("m", Combine(mCore, plainSurcharges), "kg/m");
    }

    /// <summary>
    /// Builds one factorised surcharge term  A · (ρ − ρ_c)  per material group, summed into a single
    /// StepExpr. Returns <c>null</c> when <paramref name="groups"/> is empty.
    /// Indices mirror the symbol numbering: single group carries no index, multiple groups carry 1, 2, …
    /// </summary>
    internal static StepExpr? BuildSurchargeStep(
        IReadOnlyList<(double rho, double areaMm2)> groups,
        Var rho_c_var,
        [NaturalNotation] string areaSym,
        string areaLabel,
        [NaturalNotation] string densitySym,
        string densityLabel,
        string stepBase,
        string stepSub,
        string description)
    {
        // null lets the caller skip a material class that is absent from the section.
        if (groups.Count == 0) return null;

        Expr? acc = null;
        for (int i = 0; i < groups.Count; i++)
        {
            // A single group carries no index, so its symbols read A_s and ρ_s. Several groups
            // read A_{s,1}, A_{s,2} and so on.
            int? idx = groups.Count == 1 ? null : i + 1;
            var aVarLocal = Expr.Var(SymbolDef.Natural(areaSym).Indexed(idx), groups[i].areaMm2 * 1e-6, "m²") with { Label = areaLabel };
            var rhoVarLocal = Expr.Var(SymbolDef.Natural(densitySym).Indexed(idx), groups[i].rho, "kg/m³") with { Label = densityLabel };
            // The steel area is already charged at ρ_c inside A·ρ_c, so only the density
            // difference is added. Example: 0.002 m²·(7850 − 2500) = 10.7 kg/m.
            var term = aVarLocal * (rhoVarLocal - rho_c_var);
            acc = i == 0 ? term : acc + term;
        }

        // acc is non-null here because the empty case returned above.
        return new StepExpr(
            SymbolDef.Simple(stepBase, stepSub), acc!,
            description, "kg/m");
    }

    /// <summary>
    /// Builds one plain product term  A · ρ  per material group, summed into a single
    /// StepExpr. Returns <c>null</c> when <paramref name="groups"/> is empty.
    /// </summary>
    internal static StepExpr? BuildPlainSurchargeStep(
        IReadOnlyList<(double rho, double areaMm2)> groups,
        [NaturalNotation] string areaSym,
        string areaLabel,
        [NaturalNotation] string densitySym,
        string densityLabel,
        string stepBase,
        string stepSub,
        string description)
    {
        if (groups.Count == 0) return null;

        Expr sum = BuildPlainSum(groups.Select((g, i) =>
            (SymbolDef.Natural(areaSym).Indexed(groups.Count == 1 ? null : i + 1),
                SymbolDef.Natural(densitySym).Indexed(groups.Count == 1 ? null : i + 1),
                g.areaMm2, g.rho)).ToList(),
            areaLabel, densityLabel);

        return new StepExpr(
            SymbolDef.Simple(stepBase, stepSub), sum,
            description, "kg/m");
    }
    
    /// <summary>
    /// Builds a plain sum expression where each term is a simple Product of an Area variable and a
    /// Density variable — unlike the factorised surcharges (Area · (ρ − ρ_c)) produced by BuildSurchargeStep.
    /// </summary>
    internal static Expr BuildPlainSum(
        IReadOnlyList<(SymbolDef AreaSym, SymbolDef DensitySym, double AreaMm2, double Rho)> terms,
        string areaLabel,
        string densityLabel)
    {
        Expr? acc = null;
        for (int i = 0; i < terms.Count; i++)
        {
            // Convert mm² → m² for main calculations
            var aVar = Expr.Var(terms[i].AreaSym, terms[i].AreaMm2 * 1e-6, "m²") with { Label = areaLabel };
            var rhoVar = Expr.Var(terms[i].DensitySym, terms[i].Rho, "kg/m³") with { Label = densityLabel };
            var term = aVar * rhoVar;
            acc = i == 0 ? term : acc + term;
        }

        // With no terms, as for the concrete of a section without concrete, the sum is zero.
        return acc ?? new Const(0.0, null);
    }
    
    /// <summary>
    /// Calculates elastic (stiffness) properties only (axial stiffness, stiffness moments, bending stiffnesses)
    /// </summary>
    public static GrossElasticProperties CalculateElasticProperties(
        IReadOnlyCollection<CPGeom> geometries,
        Point referencePoint,
        CompoundGeometry compoundGeometry)
    {
        // The values arrive in N, N·m and N·m², which the constants above convert.
        var (ea, esx, esy) = SectionPropertyCalculator.CalculateElasticFirstMoments(geometries);
        var (eixx, eiyy, eixy) = SectionPropertyCalculator.CalculateElasticGlobalSecondMoments(geometries);

        // Calculate neutral axis properties (parallel axis theorem applied to stiffness)
        double xRef = referencePoint.X.Millimeters;
        double yRef = referencePoint.Y.Millimeters;
        
        // Convert N → kN
        var eaVarExpr = Expr.Var("EA", ea * N_TO_KN, "kN") with { Label = "axial stiffness" };
        // Convert N·m → kN·mm
        var esxlVarExpr = Expr.Var("ES_{x,g}", esx * NM_TO_KNMM, "kN·mm") with { Label = "stiffness first moment, global x" };
        var esylVarExpr = Expr.Var("ES_{y,g}", esy * NM_TO_KNMM, "kN·mm") with { Label = "stiffness first moment, global y" };
        // Convert N·m² → kN·mm²
        var eixxVarExpr = Expr.Var("EI_{xx,g}", eixx * NM2_TO_KNMM2, "kN·mm²") with { Label = "bending stiffness about global x" };
        var eiyyVarExpr = Expr.Var("EI_{yy,g}", eiyy * NM2_TO_KNMM2, "kN·mm²") with { Label = "bending stiffness about global y" };
        var eixyVarExpr = Expr.Var("EI_{xy,g}", eixy * NM2_TO_KNMM2, "kN·mm²") with { Label = "global product stiffness" };
        var yrefVar = Expr.Var("y_{\\mathrm{ref}}", yRef, "mm") with { Label = "reference point y-coordinate" };
        var xrefVar = Expr.Var("x_{\\mathrm{ref}}", xRef, "mm") with { Label = "reference point x-coordinate" };

        // Apply parallel axis theorem: subtract EA * d² terms
        var esxlExpr = new NamedExpr("ES_x", esxlVarExpr - eaVarExpr * yrefVar, "kN·mm");
        var esylExpr = new NamedExpr("ES_y", esylVarExpr - eaVarExpr * xrefVar, "kN·mm");
        // This is the same parallel-axis shift as the geometric I_xx, weighted by modulus. The
        // units stay consistent because EA (kN) times mm² gives kN·mm².
        var eixxExpr = new NamedExpr("EI_{xx}", eixxVarExpr - new Const(2.0, null) * yrefVar * esxlVarExpr + Expr.Pow(yrefVar, 2) * eaVarExpr, "kN·mm²");
        var eiyyExpr = new NamedExpr("EI_{yy}", eiyyVarExpr - new Const(2.0, null) * xrefVar * esylVarExpr + Expr.Pow(xrefVar, 2) * eaVarExpr, "kN·mm²");
        // Unlike the geometric path, no near-zero snapping is applied, so a symmetric section may
        // show a small residual EI_xy.
        var eixyExpr = new NamedExpr("EI_{xy}", eixyVarExpr - xrefVar * esxlVarExpr - yrefVar * esylVarExpr + xrefVar * yrefVar * eaVarExpr, "kN·mm²");

        // Calculate principal bending stiffness values (kN·mm² values, converted in the variable setup)
        (double eI11, double eI22, UnitsNet.Angle _) = 
            SectionPropertyCalculator.CalculatePrincipalMoments(eixxExpr.Evaluate(), eiyyExpr.Evaluate(), eixyExpr.Evaluate());
        Var eI11Var = Expr.Var("EI_{11}", eI11, "kN·mm²") with { Label = "major principal bending stiffness" };
        Var eI22Var = Expr.Var("EI_{22}", eI22, "kN·mm²") with { Label = "minor principal bending stiffness" };

        var (xMin, xMax, yMin, yMax) = compoundGeometry.GetExtents();
        var yc_top = yMax - referencePoint.Y;
        var yc_bottom = referencePoint.Y - yMin;
        var xc_right = xMax - referencePoint.X;
        var xc_left = referencePoint.X - xMin;

        var cyTop_mm = yc_top.Millimeters;
        var cyBot_mm = yc_bottom.Millimeters;
        var cxRight_mm = xc_right.Millimeters;
        var cxLeft_mm = xc_left.Millimeters;

        var cyTopVarExpr = Expr.Var("c_{top}", cyTop_mm, "mm") with { Label = "reference to top fibre" };
        var cyBotVarExpr = Expr.Var("c_{bot}", cyBot_mm, "mm") with { Label = "reference to bottom fibre" };
        var cxRightVarExpr = Expr.Var("c_{right}", cxRight_mm, "mm") with { Label = "reference to right fibre" };
        var cxLeftVarExpr = Expr.Var("c_{left}", cxLeft_mm, "mm") with { Label = "reference to left fibre" };

        // When the reference point lies on or beyond an extreme fibre, the fibre distance is not
        // positive and dividing by it has no meaning; the stiffness modulus is then the constant 0.
        var wxxposExpr = new NamedExpr("EW_{xx,+}", cyTop_mm > 0.0 ? eixxExpr / cyTopVarExpr : new Const(0.0, null), "kN·mm");
        var wxxnegExpr = new NamedExpr("EW_{xx,-}", cyBot_mm > 0.0 ? eixxExpr / cyBotVarExpr : new Const(0.0, null), "kN·mm");
        var wyyposExpr = new NamedExpr("EW_{yy,+}", cxRight_mm > 0.0 ? eiyyExpr / cxRightVarExpr : new Const(0.0, null), "kN·mm");
        var wyynegExpr = new NamedExpr("EW_{yy,-}", cxLeft_mm > 0.0 ? eiyyExpr / cxLeftVarExpr : new Const(0.0, null), "kN·mm");

        return new GrossElasticProperties(
            ReferencePoint: referencePoint,
            EA_g: new CalcInput<UnitsNet.Force>(
                eaVarExpr, UnitsNet.Units.ForceUnit.Kilonewton),
            ES_x_g: new CalcInput<UnitsNet.Torque>(
                esxlVarExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            ES_y_g: new CalcInput<UnitsNet.Torque>(
                esylVarExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            EI_xx_g: new CalcExpr(eixxVarExpr, NM2_TO_KNMM2),
            EI_yy_g: new CalcExpr(eiyyVarExpr, NM2_TO_KNMM2),
            EI_xy_g: new CalcExpr(eixyVarExpr, NM2_TO_KNMM2),
            y_c: new CalcInput<UnitsNet.Length>(
                yrefVar, UnitsNet.Units.LengthUnit.Millimeter),
            x_c: new CalcInput<UnitsNet.Length>(
                xrefVar, UnitsNet.Units.LengthUnit.Millimeter),
            EA: new CalcInput<UnitsNet.Force>(
                eaVarExpr, UnitsNet.Units.ForceUnit.Kilonewton),
            ES_x: new CalcValue<UnitsNet.Torque>(
                esxlExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            ES_y: new CalcValue<UnitsNet.Torque>(
                esylExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            EI_xx: new CalcExpr(eixxExpr, NM2_TO_KNMM2),
            EI_yy: new CalcExpr(eiyyExpr, NM2_TO_KNMM2),
            EI_xy: new CalcExpr(eixyExpr, NM2_TO_KNMM2),
            EI_11: new CalcExpr(eI11Var, NM2_TO_KNMM2),
            EI_22: new CalcExpr(eI22Var, NM2_TO_KNMM2),
            c_top: new CalcInput<UnitsNet.Length>(
                cyTopVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_bot: new CalcInput<UnitsNet.Length>(
                cyBotVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_right: new CalcInput<UnitsNet.Length>(
                cxRightVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            c_left: new CalcInput<UnitsNet.Length>(
                cxLeftVarExpr, UnitsNet.Units.LengthUnit.Millimeter),
            EW_xx_pos: new CalcValue<UnitsNet.Torque>(
                wxxposExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            EW_xx_neg: new CalcValue<UnitsNet.Torque>(
                wxxnegExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            EW_yy_pos: new CalcValue<UnitsNet.Torque>(
                wyyposExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter),
            EW_yy_neg: new CalcValue<UnitsNet.Torque>(
                wyynegExpr, UnitsNet.Units.TorqueUnit.KilonewtonMillimeter)
        );
    }
    
    /// <summary>
    /// Calculates all geometric and elastic properties for the section
    /// </summary>
    public static (GrossGeometricProperties geometric, GrossElasticProperties elastic) CalculateAllProperties(
        IReadOnlyCollection<CPGeom> geometries,
        Point referencePoint,
        CompoundGeometry compoundGeometry)
    {
        // The two calculations are independent, each reading the extents itself, so their order
        // does not matter.
        var geometricProps = CalculateGeometricProperties(geometries, referencePoint, compoundGeometry);
        var elasticProps = CalculateElasticProperties(geometries, referencePoint, compoundGeometry);
        
        return (geometricProps, elasticProps);
    }

    /// <summary>
    /// Combines the concrete self-weight term with the surcharge terms. Without surcharges the
    /// concrete term is returned unchanged; otherwise it is wrapped as the step m_c and the
    /// surcharges are added to it.
    /// </summary>
    internal static Expr CombineMassTerms(Expr concreteCore, IReadOnlyList<Expr> surcharges)
    {
        if (surcharges.Count == 0) return concreteCore;
        // The m_c step appears only when something is added to it, so a pure concrete section
        // reports m = A·ρ_c without an extra step.
        Expr sum = new StepExpr(
            SymbolDef.Simple("m", "c"), concreteCore,
            "Concrete self-weight", "kg/m");
        foreach (Expr surcharge in surcharges)
            sum = sum + surcharge;
        return sum;
    }
}
