/*
 * Immutable record of a position and an area instead of a diameter.
 */
namespace ZalroNo.Section.Core.Models;

public sealed record StrandDisplayData(double X, double Y, double Area);
