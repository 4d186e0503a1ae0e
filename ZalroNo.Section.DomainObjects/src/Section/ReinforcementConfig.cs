using System;
using System.Text;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using static System.Math;

namespace ZalroNo.Section.DomainObjects.Section
{
    /// <summary>
    /// Reinforcement configuration with rectangular grid layout for bending design.
    ///
    /// <para><b>Coordinate System:</b></para>
    /// The section uses a right-handed 2D coordinate system with the origin at the bottom-left corner:
    /// <code>
    /// Y (up) ↑
    ///        |
    ///        |         Section
    ///        |   ┌─────────────┐
    ///        |   │             │
    ///        |   │             │
    ///        └───┴─────────────┘→ X (right)
    ///        O (origin)
    /// </code>
    /// - X-axis: horizontal, positive to the right
    /// - Y-axis: vertical, positive upward
    /// - Units: all positions are in meters
    ///
    /// <para><b>Grid Parameters:</b></para>
    /// <list type="bullet">
    /// <item><description><b>CountX</b>: Number of bars along X-axis (width direction). CountX=4 means 4 bars arranged along the width.</description></item>
    /// <item><description><b>CountY</b>: Number of bars along Y-axis (layers direction). CountY=2 means 2 rows/layers of bars.</description></item>
    /// <item><description><b>SpacingX</b>: Center-to-center distance between adjacent bars in the same row (along X-axis).</description></item>
    /// <item><description><b>SpacingY</b>: Center-to-center distance between adjacent layers (along Y-axis).</description></item>
    /// <item><description><b>AnchorPoint</b>: Position of the first bar (row 0, column 0) center in section coordinates.</description></item>
    /// </list>
    ///
    /// <para><b>Example: 4 bars in a row</b></para>
    /// <code>
    /// CountX=4, CountY=1, SpacingX=1m, AnchorPoint=(0.5m, 0.05m)
    ///
    /// Bar positions:
    /// - Bar 0: X=0.5m, Y=0.05m (first bar, at anchor point)
    /// - Bar 1: X=1.5m, Y=0.05m (0.5 + 1×1.0)
    /// - Bar 2: X=2.5m, Y=0.05m (0.5 + 2×1.0)
    /// - Bar 3: X=3.5m, Y=0.05m (0.5 + 3×1.0)
    /// </code>
    ///
    /// <para><b>Example: 2×2 grid (4 bars in 2 layers of 2)</b></para>
    /// <code>
    /// CountX=2, CountY=2, SpacingX=1m, SpacingY=5cm, AnchorPoint=(0.5m, 0.05m)
    ///
    /// Bar positions (row-major order):
    /// - Bar 0: X=0.5m,  Y=0.05m  (row 0, col 0)
    /// - Bar 1: X=1.5m,  Y=0.05m  (row 0, col 1)
    /// - Bar 2: X=0.5m,  Y=0.10m  (row 1, col 0) = 0.05 + 1×0.05
    /// - Bar 3: X=1.5m,  Y=0.10m  (row 1, col 1) = 0.05 + 1×0.05
    /// </code>
    /// </summary>
    public sealed record ReinforcementConfig
    {
        /// <summary>
        /// All properties are init-only, so a with-expression can change them without running the
        /// checks in the private constructor below.
        /// </summary>
        public int CountX { get; init; }
        public int CountY { get; init; }
        public Area AreaPerBar { get; init; }
        public Length BarDiameter { get; init; }
        public Length SpacingX { get; init; }
        public Length SpacingY { get; init; }
        public (Length X, Length Y) AnchorPoint { get; init; }
        public int DiscretizationPoints { get; init; } = 4;

        /// <summary>
        /// Every instance comes from the static factories. Counts must be zero or more. If either
        /// count is positive, area and diameter must be positive. Discretization needs at least 3
        /// points, even for an empty configuration. Spacing and anchor point are not checked, so
        /// zero or negative spacing is accepted.
        /// </summary>
        private ReinforcementConfig(
            int countX,
            int countY,
            Area areaPerBar,
            Length barDiameter,
            Length spacingX,
            Length spacingY,
            (Length X, Length Y) anchorPoint,
            int discretizationPoints = 4)
        {
            if (countX < 0) throw new ArgumentException("Count must be non-negative", nameof(countX));
            if (countY < 0) throw new ArgumentException("Count must be non-negative", nameof(countY));
            // The area and diameter checks apply when either count is positive, so CountX = 0 with
            // CountY = 2 still needs a real bar size.
            if (countX > 0 && areaPerBar.Value <= 0) throw new ArgumentException("Area must be positive when count > 0", nameof(areaPerBar));
            if (countY > 0 && areaPerBar.Value <= 0) throw new ArgumentException("Area must be positive when count > 0", nameof(areaPerBar));
            if (countX > 0 && barDiameter.Value <= 0) throw new ArgumentException("Bar diameter must be positive when count > 0", nameof(barDiameter));
            if (countY > 0 && barDiameter.Value <= 0) throw new ArgumentException("Bar diameter must be positive when count > 0", nameof(barDiameter));
            if (discretizationPoints < 3) throw new ArgumentException("Discretization points must be at least 3", nameof(discretizationPoints));

            CountX = countX;
            CountY = countY;
            AreaPerBar = areaPerBar;
            BarDiameter = barDiameter;
            SpacingX = spacingX;
            SpacingY = spacingY;
            AnchorPoint = anchorPoint;
            DiscretizationPoints = discretizationPoints;
        }

        /// <summary>
        /// Creates configuration with anchor point positioning.
        /// </summary>
        /// <param name="count">Number of bars (single row, CountY=1)</param>
        /// <param name="areaPerBar">Area per bar</param>
        /// <param name="spacingX">Center-to-center spacing between adjacent bars</param>
        /// <param name="anchorPoint">Position of the first bar center (cross-section coordinates)</param>
        /// <param name="discretizationPoints">Discretization points for integration (default: 4)</param>
        public static ReinforcementConfig WithAnchorPoint(
            int count,
            Area areaPerBar,
            Length spacingX,
            (Length X, Length Y) anchorPoint,
            int discretizationPoints = 4)
        {
            // The diameter is the equivalent circle of the given area, not a catalog size; e.g.
            // 314.16 mm² gives 20 mm.
            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            // Single row: CountY is fixed at 1 and SpacingY at zero.
            return new ReinforcementConfig(
                count,
                1,
                areaPerBar,
                diameter,
                spacingX,
                Length.Zero,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration with anchor point positioning (multi-layer).
        /// </summary>
        /// <param name="countX">Number of bars along X-axis</param>
        /// <param name="countY">Number of bar layers</param>
        /// <param name="areaPerBar">Area per bar</param>
        /// <param name="spacingX">Center-to-center spacing between adjacent bars</param>
        /// <param name="spacingY">Center-to-center spacing between adjacent layers</param>
        /// <param name="anchorPoint">Position of the first bar center (cross-section coordinates)</param>
        /// <param name="discretizationPoints">Discretization points for integration (default: 4)</param>
        public static ReinforcementConfig WithAnchorPoint(
            int countX,
            int countY,
            Area areaPerBar,
            Length spacingX,
            Length spacingY,
            (Length X, Length Y) anchorPoint,
            int discretizationPoints = 4)
        {
            // Same equivalent-circle diameter; spacingY is stored as given, even when countY is 1.
            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                diameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration with anchor point positioning using bar diameter (more common format).
        /// </summary>
        /// <param name="countX">Number of bars along section width</param>
        /// <param name="countY">Number of bars along section height</param>
        /// <param name="barDiameter">Bar diameter (e.g., 12mm, 16mm, 20mm)</param>
        /// <param name="spacingY">Center-to-center spacing between adjacent layers. Pass UnitsNet.Length.Zero for single-layer.</param>
        /// <param name="sectionWidth">Section width for computing X spacing from edge covers</param>
        /// <param name="sideCover">Side cover (section edge to bar surface)</param>
        /// <param name="anchorPoint">Position of the first bar center (cross-section coordinates)</param>
        /// <param name="discretizationPoints">Discretization points for integration (default: 4)</param>
        public static ReinforcementConfig WithAnchorPoint(
            int countX,
            int countY,
            Length barDiameter,
            Length spacingY,
            Length sectionWidth,
            Length sideCover,
            (Length X, Length Y) anchorPoint,
            int discretizationPoints = 4)
        {
            // Area comes from the bar catalog, keyed by the diameter in millimetres. X spacing
            // puts the first and last bar centres sideCover + d/2 inside each edge; e.g. width 300
            // mm, cover 30 mm, d 20 mm and 3 bars gives (300 − 60 − 20) / 2 = 110 mm. The bars
            // only end at the far cover if anchorPoint.X is sideCover + d/2, because anchorPoint
            // is taken from the caller and not derived from sideCover.
            var areaPerBar = ReinforcementConfigExtensions.CalculateArea(barDiameter);
            // spacingX = (width - 2 * sideCover - diameter) / (countX - 1)
            var spacingX = countX > 1
                ? (sectionWidth - 2 * sideCover - barDiameter) / (countX - 1)
                : Length.Zero;

            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                barDiameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for top reinforcement (near compressed face).
        /// </summary>
        public static ReinforcementConfig WithTopCover(
            int count,
            Area areaPerBar,
            Length sectionWidth,
            Length sectionHeight,
            Length topCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            // Zero bars returns the empty configuration before any diameter is derived. A negative
            // count continues to the constructor and throws there. With one bar the spacing is
            // zero and the bar sits at sideCover + d/2 from the left edge, not centred.
            if (count == 0) return Empty();

            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - diameter) / (count - 1) : Length.Zero;

            // Y = height - topCover - d/2 (center of first bar)
            var anchorPoint = (X: sideCover + diameter / 2, Y: sectionHeight - topCover - diameter / 2);

            // The first bar centre sits d/2 below the top cover; e.g. height 500 mm, top cover 40
            // mm and d 20 mm gives Y = 450 mm and X = side cover + 10 mm.
            return new ReinforcementConfig(
                count, 1, areaPerBar, diameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for top reinforcement from bar diameter alone.
        /// </summary>
        public static ReinforcementConfig WithTopCover(
            int count,
            Length barDiameter,
            Length sectionWidth,
            Length sectionHeight,
            Length topCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            if (count == 0) return Empty();

            // Area is looked up from the catalog, while spacing and anchor use the diameter
            // exactly as given.
            var areaPerBar = ReinforcementConfigExtensions.CalculateArea(barDiameter);
            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (count - 1) : Length.Zero;

            // Y = height - topCover - d/2 (center of first bar)
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: sectionHeight - topCover - barDiameter / 2);

            return new ReinforcementConfig(
                count, 1, areaPerBar, barDiameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for top reinforcement with explicit bar diameter.
        /// Use this when you have bar diameter from catalog.
        /// </summary>
        public static ReinforcementConfig WithTopCover(
            int count,
            Area areaPerBar,
            Length barDiameter,
            Length sectionWidth,
            Length sectionHeight,
            Length topCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            // Area and diameter are both stored as given and are not checked against each other.
            // Only the diameter sets spacing and anchor.
            if (count == 0) return Empty();

            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (count - 1) : Length.Zero;

            // Y = height - topCover - d/2 (center of first bar)
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: sectionHeight - topCover - barDiameter / 2);

            return new ReinforcementConfig(
                count, 1, areaPerBar, barDiameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }



        /// <summary>
        /// Creates configuration for bottom reinforcement (near tension face).
        /// </summary>
        public static ReinforcementConfig WithBottomCover(
            int count,
            Area areaPerBar,
            Length sectionWidth,
            Length bottomCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            if (count == 0) return Empty();

            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - diameter) / (count - 1) : Length.Zero;

            // Y = bottomCover + d/2 (center of first bar)
            // e.g., cover=50mm, d=50mm → center at Y=75mm
            var anchorPoint = (X: sideCover + diameter / 2, Y: bottomCover + diameter / 2);

            return new ReinforcementConfig(
                count, 1, areaPerBar, diameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for bottom reinforcement from bar diameter alone.
        /// </summary>
        public static ReinforcementConfig WithBottomCover(
            int count,
            Length barDiameter,
            Length sectionWidth,
            Length bottomCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            if (count == 0) return Empty();

            var areaPerBar = ReinforcementConfigExtensions.CalculateArea(barDiameter);
            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (count - 1) : Length.Zero;

            // Y = bottomCover + d/2 (center of first bar)
            // e.g., cover=50mm, d=50mm → center at Y=75mm
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: bottomCover + barDiameter / 2);

            return new ReinforcementConfig(
                count, 1, areaPerBar, barDiameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }

        /// <summary>
        /// Bottom-row counterpart of the overload that takes both area and diameter. Neither is
        /// checked against the other, and only the diameter sets spacing and the anchor Y =
        /// bottomCover + d/2.
        /// </summary>
        public static ReinforcementConfig WithBottomCover(
            int count,
            Area areaPerBar,
            Length barDiameter,
            Length sectionWidth,
            Length bottomCover,
            Length sideCover,
            int discretizationPoints = 4)
        {
            if (count == 0) return Empty();

            var spacingX = count > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (count - 1) : Length.Zero;

            // Y = bottomCover + d/2 (center of first bar)
            // e.g., cover=50mm, d=50mm → center at Y=75mm
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: bottomCover + barDiameter / 2);

            return new ReinforcementConfig(
                count, 1, areaPerBar, barDiameter, spacingX, Length.Zero, anchorPoint, discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for multi-layer top reinforcement (series of bars near compressed face).
        /// </summary>
        public static ReinforcementConfig WithTopCoverMultiLayer(
            int countX,
            int countY,
            Area areaPerBar,
            Length sectionWidth,
            Length sectionHeight,
            Length topCover,
            Length sideCover,
            Length layerSpacing,
            int discretizationPoints = 4)
        {
            // A zero in either count returns the empty configuration. The single-row builders
            // check only their one count.
            if (countX * countY == 0) return Empty();

            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            var spacingX = countX > 1 ? (sectionWidth - 2 * sideCover - diameter) / (countX - 1) : Length.Zero;
            // With a single layer, layerSpacing is dropped. With several layers it is passed
            // through with its sign and is not checked.
            var spacingY = countY > 1 ? layerSpacing : Length.Zero;

            // Y = height - topCover - d/2 (center of first bar)
            var anchorPoint = (X: sideCover + diameter / 2, Y: sectionHeight - topCover - diameter / 2);

            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                diameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for multi-layer top reinforcement from bar diameter alone.
        /// </summary>
        public static ReinforcementConfig WithTopCoverMultiLayer(
            int countX,
            int countY,
            Length barDiameter,
            Length sectionWidth,
            Length sectionHeight,
            Length topCover,
            Length sideCover,
            Length layerSpacing,
            int discretizationPoints = 4)
        {
            if (countX * countY == 0) return Empty();

            var areaPerBar = ReinforcementConfigExtensions.CalculateArea(barDiameter);
            var spacingX = countX > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (countX - 1) : Length.Zero;
            var spacingY = countY > 1 ? layerSpacing : Length.Zero;

            // Y = height - topCover - d/2 (center of first bar)
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: sectionHeight - topCover - barDiameter / 2);

            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                barDiameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for multi-layer bottom reinforcement (series of bars near tension face).
        /// </summary>
        public static ReinforcementConfig WithBottomCoverMultiLayer(
            int countX,
            int countY,
            Area areaPerBar,
            Length sectionWidth,
            Length bottomCover,
            Length sideCover,
            Length layerSpacing,
            int discretizationPoints = 4)
        {
            if (countX * countY == 0) return Empty();

            var diameter = ReinforcementConfigExtensions.CalculateBarDiameter(areaPerBar);
            var spacingX = countX > 1 ? (sectionWidth - 2 * sideCover - diameter) / (countX - 1) : Length.Zero;
            var spacingY = countY > 1 ? layerSpacing : Length.Zero;

            // Y = bottomCover + d/2 (center of first bar)
            // e.g., cover=50mm, d=50mm → center at Y=75mm
            var anchorPoint = (X: sideCover + diameter / 2, Y: bottomCover + diameter / 2);

            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                diameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates configuration for multi-layer bottom reinforcement from bar diameter alone.
        /// </summary>
        public static ReinforcementConfig WithBottomCoverMultiLayer(
            int countX,
            int countY,
            Length barDiameter,
            Length sectionWidth,
            Length bottomCover,
            Length sideCover,
            Length layerSpacing,
            int discretizationPoints = 4)
        {
            if (countX * countY == 0) return Empty();

            var areaPerBar = ReinforcementConfigExtensions.CalculateArea(barDiameter);
            var spacingX = countX > 1 ? (sectionWidth - 2 * sideCover - barDiameter) / (countX - 1) : Length.Zero;
            var spacingY = countY > 1 ? layerSpacing : Length.Zero;

            // Y = bottomCover + d/2 (center of first bar)
            // e.g., cover=50mm, d=50mm → center at Y=75mm
            var anchorPoint = (X: sideCover + barDiameter / 2, Y: bottomCover + barDiameter / 2);

            return new ReinforcementConfig(
                countX,
                countY,
                areaPerBar,
                barDiameter,
                spacingX,
                spacingY,
                anchorPoint,
                discretizationPoints);
        }

        /// <summary>
        /// Creates empty configuration (no reinforcement).
        /// </summary>
        public static ReinforcementConfig Empty()
        {
            // Both counts are zero, so the constructor skips the area and diameter checks and zero
            // sizes pass. Discretization stays at 4 so it meets the minimum of 3.
            return new ReinforcementConfig(
                0, 0, Area.Zero,
                Length.Zero, Length.Zero, Length.Zero,
                (Length.Zero, Length.Zero), discretizationPoints: 4);
        }

        /// <summary>
        /// Keeps the usual record text layout, e.g. "ReinforcementConfig { CountX = 4, ... }". The
        /// space before '}' is added only when PrintMembers wrote at least one member.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("ReinforcementConfig");
            sb.Append(" { ");
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    /// Conversions used by the factories. They are not inverses: the diameter from an area is the
    /// exact circle, while the area from a diameter comes from the catalog. A round trip therefore
    /// need not return the starting value.
    /// </summary>
    public static class ReinforcementConfigExtensions
    {
        /// <summary>
        /// Calculates bar diameter from area.
        /// </summary>
        public static Length CalculateBarDiameter(Area areaPerBar)
        {
            // d = 2·√(A/π), in metres; e.g. 3.1416e-4 m² gives 0.02 m. Zero area gives zero, and a
            // negative area gives NaN.
            return (2 * Sqrt(areaPerBar.SquareMeters / PI)).Meters();
        }

        /// <summary>
        /// Calculates area from bar diameter using standard bar sizes.
        /// </summary>
        public static Area CalculateArea(Length barDiameter)
        {
            // The lookup uses the millimetre value, so the catalog decides what a size outside its
            // list yields.
            double areaMm2 = ReinforcementBarCatalog.BarAreaMm2(barDiameter.Millimeters);
            return Area.FromSquareMillimeters(areaMm2);
        }
    }
}
