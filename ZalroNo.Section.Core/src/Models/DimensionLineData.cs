/*
 * Immutable record holding everything needed to draw one dimension: extension lines, dimension
 * line, label position, text and angle, tick endpoints and two anchor points. Equality compares
 * these values.
 */
namespace ZalroNo.Section.Core.Models
{
    public record DimensionLineData(
        Point2D ExtensionLineTopStart,
        Point2D ExtensionLineTopEnd,
        Point2D ExtensionLineBottomStart,
        Point2D ExtensionLineBottomEnd,
        Point2D DimensionLineStart,
        Point2D DimensionLineEnd,
        Point2D LabelPosition,
        string LabelText,
        double LabelAngle,
        Point2D TickTopStart,
        Point2D TickTopEnd,
        Point2D TickBottomStart,
        Point2D TickBottomEnd,
        Point2D AnchorA,
        Point2D AnchorB)
    {
        /// <summary>
        /// These four init-only properties sit outside the constructor. They are set only through
        /// an object initializer, and the three strings default to empty when omitted.
        /// </summary>
        public bool AlwaysShowLabel { get; init; }
        public string LabelSymbol { get; init; } = "";
        public string LabelSubscript { get; init; } = "";
        public string LabelValueText { get; init; } = "";
    }
}
