namespace BeamEC2.Core.Reporting;

/// <summary>
/// The report lines that lead to one result, in the order they are shown.
/// </summary>
public class Equation<T>(params T[] lines) : List<T>(lines);
