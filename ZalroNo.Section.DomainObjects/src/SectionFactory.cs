using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Geometry.Shapes;
using ZalroNo.Section.NumericExtensions;
using NetTopologySuite.Geometries;
using UnitsNet;
using Length=UnitsNet.Length;
using Area = UnitsNet.Area;
using Pressure = UnitsNet.Pressure;
using Angle = UnitsNet.Angle;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.DomainObjects;

/// <summary>
/// Provides methods for creating complete cross-sections with reinforcement.
/// </summary>
public static class SectionFactory
{
    /// <summary>Default circular bar discretization points per prestressed bar.</summary>
    public const int ProjectBarDiscretizationPoints = 16;

    /// <summary>
    /// Creates a rectangular cross-section with reinforcement.
    /// </summary>
    /// <param name="concrete">Concrete material for the rectangular section.</param>
    /// <param name="steel">Steel material for reinforcement bars.</param>
    /// <param name="config">Rectangular section configuration.</param>
    /// <param name="topReinforcement">Top reinforcement configuration.</param>
    /// <param name="bottomReinforcement">Bottom reinforcement configuration.</param>
    /// <returns>A compound geometry representing the complete cross-section with reinforcement.</returns>
    public static CompoundGeometry CreateRectangularSection(
        Material concrete,
        Material steel,
        RectangularSectionConfig config,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(concrete);
        ArgumentNullException.ThrowIfNull(steel);
        ArgumentNullException.ThrowIfNull(config);
        
        // The section is a one-member compound. The bars are added last so that they can be voided
        // out of the concrete.
        var baseSection = new CompoundGeometry([RectangularGeometry.Create(config.Width, config.Height, concrete)]);
        // A missing reinforcement layer becomes ReinforcementConfig.Empty(), so the bar builder
        // never receives null.
        var topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        var bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);
        
        return AddReinforcementToSection(baseSection, topBars.Concat(bottomBars));
    }
    
    /// <summary>
    /// Creates a T-section with reinforcement.
    /// </summary>
    /// <param name="concrete">Concrete material for the T-section.</param>
    /// <param name="steel">Steel material for reinforcement bars.</param>
    /// <param name="config">T-section configuration.</param>
    /// <param name="topReinforcement">Top reinforcement configuration (typically in flange).</param>
    /// <param name="bottomReinforcement">Bottom reinforcement configuration (typically in web).</param>
    /// <returns>A compound geometry representing the complete cross-section with reinforcement.</returns>
    public static CompoundGeometry CreateTSection(
        Material concrete,
        Material steel,
        TSectionConfig config,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(concrete);
        ArgumentNullException.ThrowIfNull(steel);
        ArgumentNullException.ThrowIfNull(config);
        
        CPGeom baseSection;
        // The second size passed below is Height minus FlangeThickness, meaning Height is the
        // overall depth. For example, Height 600 mm with a 150 mm flange gives 450 mm.
        if (config.FlangeBaseWidth.HasValue)
        {
            // Use TrapezoidalTSectionGeometry for angled flanges
            baseSection = TrapezoidalTSectionGeometry.Create(
                config.WebWidth,
                config.Height - config.FlangeThickness,
                config.FlangeWidth,
                config.FlangeBaseWidth.Value,
                config.FlangeThickness,
                concrete);
        }
        else
        {
            // Use simple TSectionGeometry for constant width flange
            baseSection = TSectionGeometry.Create(
                config.WebWidth,
                config.Height - config.FlangeThickness,
                config.FlangeWidth,
                config.FlangeThickness,
                concrete);
        }
        
        var sectionGeometry = new CompoundGeometry([baseSection]);
        
        var topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        var bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);
        
        return AddReinforcementToSection(sectionGeometry, topBars.Concat(bottomBars));
    }
    
    /// <summary>
    /// Creates an I-girder section with reinforcement.
    /// </summary>
    /// <param name="concrete">Concrete material for the I-girder section.</param>
    /// <param name="steel">Steel material for reinforcement bars.</param>
    /// <param name="girderType">Girder type.</param>
    /// <param name="topReinforcement">Top reinforcement configuration (typically in top flange).</param>
    /// <param name="bottomReinforcement">Bottom reinforcement configuration (typically in bottom flange).</param>
    /// <returns>A compound geometry representing the complete cross-section with reinforcement.</returns>
    public static CompoundGeometry CreateIGirderSection(
        Material concrete,
        Material steel,
        int girderType,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(concrete);
        ArgumentNullException.ThrowIfNull(steel);
        
        // There is no null check for the girder type because it is an int. Its range is left to
        // IGirderGeometry.
        var iGirderGeometry = new CompoundGeometry([IGirderGeometry.Create(girderType, concrete)]);
        
        var topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        var bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);
        
        return AddReinforcementToSection(iGirderGeometry, topBars.Concat(bottomBars));
    }
    
    /// <summary>
    /// Creates a bridge T-beam section: a rectangular top slab with two
    /// symmetric trapezoidal webs below it.
    /// </summary>
    /// <param name="concrete">Concrete material.</param>
    /// <param name="steel">Steel material for the reinforcement bars.</param>
    /// <param name="topReinforcement">Top reinforcement configuration.</param>
    /// <param name="bottomReinforcement">Bottom reinforcement configuration.</param>
    public static CompoundGeometry CreateBridgeTBeamSection(
        Material concrete,
        Material steel,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(concrete);
        ArgumentNullException.ThrowIfNull(steel);

        // Slab: rectangle 2400 x 50 shifted left by 1200 and down by 50; then two trapezoids at +-600
        CPGeom rectangle = RectangularGeometry.Create(2400.Millimeters(), 50.Millimeters(), concrete)
            .ShiftSection(-1200.Millimeters(), -50.Millimeters());

        // The top edge of each web, at y = -0.05, meets the underside of the slab after the slab's
        // 50 mm downward shift. Each web is 0.13 wide at y = -0.80 and 0.205 wide at the top.
        Coordinate[] trapezoidPoints =
        [
            new Coordinate(-0.065, -0.80),
            new Coordinate(0.065, -0.80),
            new Coordinate(0.1025, -0.05),
            new Coordinate(-0.1025, -0.05)
        ];

        // Both webs are built from the same point array. They differ only in their horizontal
        // shift of minus or plus 600 mm.
        CPGeom trapezoidLeft = TrapezoidalGeometry.CreateFromPoints(trapezoidPoints, concrete)
            .ShiftSection(-600.Millimeters(), Length.Zero);
        CPGeom trapezoidRight = TrapezoidalGeometry.CreateFromPoints(trapezoidPoints, concrete)
            .ShiftSection(600.Millimeters(), Length.Zero);

        CompoundGeometry section = new([rectangle, trapezoidLeft, trapezoidRight]);

        IEnumerable<CPGeom> topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        IEnumerable<CPGeom> bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);

        return AddReinforcementToSection(section, topBars.Concat(bottomBars));
    }

    /// <summary>
    /// Creates a bridge slab strip of the configured thickness and effective
    /// strip width with reinforcement.
    /// </summary>
    /// <param name="concrete">Concrete material for the slab.</param>
    /// <param name="steel">Steel material for reinforcement bars.</param>
    /// <param name="config">Slab-strip configuration.</param>
    /// <param name="topReinforcement">Top reinforcement configuration.</param>
    /// <param name="bottomReinforcement">Bottom reinforcement configuration.</param>
    public static CompoundGeometry CreateSlabStrip(
        Material concrete,
        Material steel,
        SlabStripSectionConfig config,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(concrete);
        ArgumentNullException.ThrowIfNull(steel);
        ArgumentNullException.ThrowIfNull(config);

        CompoundGeometry sectionGeometry = new(
            [SlabStripGeometry.Create(config.SlabThickness, config.EffectiveStripWidth, concrete)]);

        IEnumerable<CPGeom> topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        IEnumerable<CPGeom> bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);

        return AddReinforcementToSection(sectionGeometry, topBars.Concat(bottomBars));
    }

    /// <summary>
    /// Creates a COMPOSITE bridge slab strip: the precast element plus the
    /// cast-in-place concrete topping, two distinct concretes meeting at the
    /// pour joint.
    /// </summary>
    /// <param name="precastConcrete">Concrete of the precast element.</param>
    /// <param name="toppingConcrete">Concrete of the topping.</param>
    /// <param name="steel">Steel for the reinforcement bars.</param>
    /// <param name="config">Composite slab-strip configuration.</param>
    /// <param name="topReinforcement">Reinforcement lumped near the strip's top.</param>
    /// <param name="bottomReinforcement">Reinforcement lumped near the strip's bottom.</param>
    public static CompoundGeometry CreateCompositeSlabStrip(
        Material precastConcrete,
        Material toppingConcrete,
        Material steel,
        CompositeSlabStripConfig config,
        ReinforcementConfig? topReinforcement = null,
        ReinforcementConfig? bottomReinforcement = null)
    {
        ArgumentNullException.ThrowIfNull(precastConcrete);
        ArgumentNullException.ThrowIfNull(toppingConcrete);
        ArgumentNullException.ThrowIfNull(steel);
        ArgumentNullException.ThrowIfNull(config);

        CompoundGeometry sectionGeometry = SlabStripGeometry.CreateComposite(
            config.PrecastThickness,
            config.ToppingThickness,
            config.EffectiveStripWidth,
            precastConcrete,
            toppingConcrete);

        IEnumerable<CPGeom> topBars = CreateReinforcementBars(topReinforcement ?? ReinforcementConfig.Empty(), steel);
        IEnumerable<CPGeom> bottomBars = CreateReinforcementBars(bottomReinforcement ?? ReinforcementConfig.Empty(), steel);

        return AddReinforcementToSection(sectionGeometry, topBars.Concat(bottomBars));
    }

    /// <summary>
    /// Creates reinforcement bars based on configuration.
    /// </summary>
    private static List<CPGeom> CreateReinforcementBars(ReinforcementConfig config, Material steelMaterial)
    {
        var bars = new List<CPGeom>();
        
        // A zero or negative product of counts means there are no bars, and an empty list is
        // returned. The concrete is then left without voids.
        if (config.CountX * config.CountY <= 0)
            return bars;

        // Create circular geometries for each bar
        for (int row = 0; row < config.CountY; row++)
        {
            for (int col = 0; col < config.CountX; col++)
            {
                // Bars form a grid measured from the anchor. For example, anchor x 50 mm, SpacingX
                // 100 mm and CountX 3 give x = 50, 150 and 250 mm. A negative spacing runs the
                // grid the other way.
                var xPos = config.AnchorPoint.X + config.SpacingX * col;
                var yPos = config.AnchorPoint.Y + config.SpacingY * row;
                
                // The diameter is that of the equal-area polygon, not of the nominal bar. The
                // summed steel area therefore equals AreaPerBar times the bar count.
                var barGeometry = CircularGeometry.Create(
                    CalculateBarDiameter(config.AreaPerBar, config.DiscretizationPoints),
                    steelMaterial,
                    config.DiscretizationPoints)
                    .ShiftSection(xPos, yPos);
                
                bars.Add(barGeometry);
            }
        }


        return bars;
    }
    
    /// <summary>
    /// Calculates the diameter of a discretized circular void with the same area as a duct.
    /// </summary>
    /// <param name="ductDiameter">Diameter of the duct.</param>
    /// <param name="discretizationPoints">Number of points for circular discretization.</param>
    /// <returns>Diameter of the circular void.</returns>
    public static Length CalculateDuctVoidDiameter(
        Length ductDiameter, 
        int discretizationPoints = 32)
    {
        // First the true circular area of the duct is taken, πd²/4. The polygon of the same area
        // is then sized from it.
        var area=Area.FromSquareMeters(Math.PI*ductDiameter.Meters*ductDiameter.Meters/4);
        return CalculateBarDiameter(area, discretizationPoints);
    }

    /// <summary>
    /// Calculates the diameter of a bar (strand, rebar) so it will have n-point discretization
    /// and the same area as the original bar.
    /// </summary>
    /// <param name="totalArea">Area of the bar.</param>
    /// <param name="discretizationPoints">Number of points for circular discretization.</param>
    /// <returns>Diameter of the discretized bar.</returns>
    public static Length CalculateBarDiameter(Area totalArea, int discretizationPoints = 32)
    {
        // Fewer than three points cannot enclose an area.
        if (discretizationPoints < 3)
            throw new ArgumentException("Discretization points must be at least 3", nameof(discretizationPoints));

        // The polygon is split into n equal triangles, one per side, each meeting at the centre.
        double barArea = totalArea.SquareMeters / discretizationPoints;
        // This line solves triangle area = side² / (4·tan(π/n)) for the side.
        double barSide = 2 * Math.Sqrt(barArea) * Math.Sqrt(Math.Tan(Math.PI / discretizationPoints));
        // This is the apothem, the distance from the centre to the middle of a side.
        double radius = barSide / (2 * Math.Tan(Math.PI / discretizationPoints));
        // The result is twice the distance from the centre to a vertex, so the polygon's vertices
        // lie on this diameter. For example, n = 4 and area 1 give side 1, apothem 0.5 and
        // diameter √2 ≈ 1.414.
        return (2 * Math.Sqrt(radius * radius + Math.Pow(.5 * barSide, 2))).Meters();
    }

    /// <summary>
    /// Adds reinforcement to a section geometry.
    /// </summary>
    private static CompoundGeometry AddReinforcementToSection(CompoundGeometry section, IEnumerable<CPGeom> bars)
    {
        // The bars are materialised once because they are enumerated twice. The same instances are
        // used both for voiding and for appending.
        var barList = bars.ToList();
        // Concrete geometries come first and bars after them. Each bar is passed both as a void in
        // the concrete and as a steel member of its own.
        var voidedGeometries = VoidSubtraction.Apply(section.Geometries, barList)
            .Concat(barList)
            .ToArray();

#pragma warning disable CA2252 // This API requires opting into preview features
        return new CompoundGeometry(voidedGeometries);
#pragma warning restore CA2252 // This API requires opting into preview features
    }

    /// <summary>
    /// Creates stirrup (shear link) circular bars based on configuration.
    /// </summary>
    /// <param name="config">Stirrup configuration.</param>
    /// <param name="sectionWidth">Section width.</param>
    /// <param name="sectionHeight">Section height.</param>
    /// <param name="steelMaterial">Steel material for the bars.</param>
    /// <returns>List of circular geometries representing stirrup bars.</returns>
    public static List<CPGeom> CreateStirrupBars(
        StirrupConfig config,
        Length sectionWidth,
        Length sectionHeight,
        Material steelMaterial)
    {
        var bars = new List<CPGeom>();

        // A zero or negative diameter switches stirrups off. The bar size itself comes from
        // AreaPerLeg, not from Diameter.
        if (config.Diameter.Value <= 0)
            return bars;

        // Calculate stirrup bounds
        var (_, stirrupHeight, _, anchorY) = config.CalculateBounds(sectionWidth, sectionHeight);
        
        // Create bars at both Y levels (top and bottom legs)
        var topY = anchorY;
        // The two rows of bars are stirrupHeight apart, starting at anchorY.
        var bottomY = anchorY + stirrupHeight;

        // Create bars for each leg position
        var legPositions = config.GetLegXPositions(sectionWidth);
        
        // Each leg position yields two bars, one per row. The result holds twice as many bars as
        // there are leg positions.
        foreach (var xPos in legPositions)
        {
            // Create bar at top level
            var topBar = CircularGeometry.Create(
                CalculateBarDiameter(config.AreaPerLeg, config.DiscretizationPoints),
                steelMaterial,
                config.DiscretizationPoints)
                .ShiftSection(xPos, topY);
            bars.Add(topBar);

            // Create bar at bottom level
            var bottomBar = CircularGeometry.Create(
                CalculateBarDiameter(config.AreaPerLeg, config.DiscretizationPoints),
                steelMaterial,
                config.DiscretizationPoints)
                .ShiftSection(xPos, bottomY);
            bars.Add(bottomBar);
        }

        return bars;
    }
}
