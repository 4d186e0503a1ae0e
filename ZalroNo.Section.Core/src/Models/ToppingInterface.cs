namespace ZalroNo.Section.Core.Models;

/// <summary>
/// One plotted topping interface: the depth of the junction and the stress and
/// unit strain at it, before and after a re-plot.
/// </summary>
/// <param name="Depth_mm">The depth of the junction.</param>
/// <param name="StressBefore_MPa">The plot stress at the interface before the re-plot.</param>
/// <param name="StressAfter_MPa">The plot stress at the interface after the re-plot.</param>
/// <param name="StrainBefore">The unit strain at the interface before the re-plot.</param>
/// <param name="StrainAfter">The unit strain at the interface after the re-plot.</param>
public record ToppingInterface (double Depth_mm, double StressBefore_MPa, double StressAfter_MPa, double StrainBefore, double StrainAfter);
