/*
 * Immutable record holding a position, a diameter and an optional label that defaults to null.
 */
namespace ZalroNo.Section.Core.Models;

public sealed record BarDisplayData(double X, double Y, double Diameter, string? Label = null);
