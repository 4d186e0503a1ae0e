/*
 * Readonly record struct of two coordinates, copied on assignment and compared by value.
 */
namespace ZalroNo.Section.Core.Models
{
    public readonly record struct Point2D(double X, double Y);
}
