/*
 * Exposes a section's total perimeter and its top, bottom, left and right parts, each as a plain
 * double in millimetres.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public interface IPerimeterByExposedSide
{
    double TotalPerimeter_mm { get; }
    double TopPerimeter_mm { get; }
    double BottomPerimeter_mm { get; }
    double LeftPerimeter_mm { get; }
    double RightPerimeter_mm { get; }
}
