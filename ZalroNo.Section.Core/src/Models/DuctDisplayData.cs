/*
 * Immutable record of a position and diameter, compared by value.
 */
namespace ZalroNo.Section.Core.Models;

public sealed record DuctDisplayData(double X, double Y, double Diameter);
