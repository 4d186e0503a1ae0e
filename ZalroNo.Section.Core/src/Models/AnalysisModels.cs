using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.Models;

/// <summary>
/// Position and diameter of a single reinforcement bar for the legacy diagram engine.
/// </summary>
/// <param name="U_mm">The horizontal position of the bar center.</param>
/// <param name="Depth_mm">The distance from the top edge of the section to the center of the reinforcement.</param>
/// <param name="Diameter_mm">The diameter or equivalent diameter of the metallic bar.</param>
public record DiagramBarPosition(
    double U_mm, 
    double Depth_mm, 
    double Diameter_mm);

/// <summary>
/// Data describing the current analysis stage.
/// </summary>
/// <param name="StageNumber">Computational step number.</param>
/// <param name="LimitState">Name of the limit state being analysed.</param>
/// <param name="IsCracked">Whether the section has cracked during the analysis.</param>
public record AnalysisStageInfo(int StageNumber, string LimitState, bool IsCracked);
/// <summary>
/// Data describing the current neutral axis.
/// </summary>
/// <param name="Depth_mm">Depth of the neutral axis, the distance from the top edge of the section in millimeters.</param>
/// <param name="Angle_deg">Angle of the neutral axis to the section's horizontal edge.</param>
/// <param name="SectionDepth_mm">Section total height in millimeters. Used to validate the neutral axis presence inside section.</param>
public record NeutralAxisInfo(double Depth_mm, double Angle_deg, double SectionDepth_mm);

/// <summary>
/// Strain distribution of the section.
/// </summary>
/// <param name="ε_top">Real concrete strain at the top edge of the section.</param>
/// <param name="ε_bottom">Real strain at the bottom edge of the section.</param>
/// <param name="LayerStrains">Layer-by-layer metallic reinforcement strains and their depths.</param>
public record StrainDistributionData(double ε_top, double ε_bottom, IReadOnlyList<ReinforcementLayerStrain> LayerStrains);

/// <summary>
/// Strain of a single reinforcement layer.
/// </summary>
/// <param name="Depth_mm">Depth of the layer's center of gravity from the top edge of the section.</param>
/// <param name="Strain">Real strain of the reinforcing material at the center of gravity of the reinforcement.</param>
/// <param name="BarCount">Number of reinforcing bars in this layer.</param>
/// <param name="Area_mm2">Total area of the reinforcement layer.</param>
public record ReinforcementLayerStrain(double Depth_mm, double Strain, int BarCount, double Area_mm2);
/// <summary>
/// Concrete force paired with the depth at which its resultant acts, in millimetres. Forces in
/// these records are in kilonewtons while stresses are in MPa and areas in mm², so a force built
/// from them must be divided by 1000: 10 MPa acting over 20,000 mm² gives 200,000 N, stored as 200
/// kN. Keeping the resultant depth beside the force lets a moment about any reference depth be
/// taken without going back to the stress block.
/// </summary>
public record ConcreteForceData(double Force_kN, double ResultantDepth_mm);
/// <summary>
/// Force and stress of a single reinforcement layer.
/// </summary>
/// <param name="LayerIndex">Layer number.</param>
/// <param name="Depth_mm">Layer depth.</param>
/// <param name="Force_kN">Reinforcement force.</param>
/// <param name="Stress_MPa">Reinforcement stress.</param>
/// <param name="IsTension">Whether the reinforcement layer is in tension. <see langword="false" /> means reinforcement is compressed.</param>
/// <param name="IsStrand">Whether the reinforcement is a strand.</param>
public record ReinforcementLayerForce(int LayerIndex, double Depth_mm, double Force_kN, double Stress_MPa, bool IsTension, bool IsStrand);
