namespace ZalroNo.Section.Analysis;

/// <summary>
/// Maps a point of the section to its strain.
/// </summary>
/// <param name="x_Meters">The X coordinate of the point. Units: Meters</param>
/// <param name="y_Meters">The Y coordinate of the point. Units: Meters</param>
/// <returns>The strain at the point.</returns>
public delegate double StrainField(double x_Meters, double y_Meters);
