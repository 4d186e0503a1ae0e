using ZalroNo.Section.Analysis;

using MathNet.Numerics;

using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
///     Isolated calculation methods for ultimate limit state design
/// </summary>
internal static class UltimateCalculations
{
    /// <summary>Resistance moment with no applied axial force</summary>
    public static UltimateDesignResult CalculateMomentResistance(ConcreteSection section)
    {
        // Zero axial force means the neutral axis balances compression against tension: pure
        // bending.
        Force N_Ed = Force.Zero;
        // The same angle is passed to the stress call, so the stresses use the frame the capacity
        // was solved in.
        Angle theta = Angle.Zero;

        // Only argument, invalid-state and non-convergence failures become a zero result carrying
        // the message. Any other exception still propagates. A zero moment and depth here mark a
        // failure, not a computed value.
        try
        {
            // Solve for neutral axis depth placing net axial force at N_Ed
            UltimateBendingResults result = section.UltimateBendingCapacity(N_Ed, theta);
            Torque M_Rd = result.M_xy;

            // Calculate stresses using the facade method with cached depth
            StressAnalysisResult stressResult = section.CalculateUltimateStress(result, theta);

            // Get max/min concrete stress directly from grid
            Pressure maxConcreteStress = GetMaxConcreteStress(stressResult);

            // Get max reinforcement stress directly from stored stresses
            Pressure maxReinforcementStress = GetMaxSteelStress(stressResult);
            // The note reads, for example, "M_Rd = 245.3 kNm, x = 87 mm".
            return new(M_Rd, result.depth_NA, maxConcreteStress, maxReinforcementStress,
                $"M_Rd = {M_Rd.KilonewtonMeters:F1} kNm, x = {result.depth_NA.Millimeters:F0} mm");
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException
                                       or NonConvergenceException)
        {
            return new(
                Torque.Zero, Length.Zero, Pressure.Zero, Pressure.Zero,
                "Error in ultimate calculation: " + ex.Message);
        }
    }

    /// <summary>Get maximum concrete stress directly from grid</summary>
    private static Pressure GetMaxConcreteStress(StressAnalysisResult stressResult)
    {
        // An empty grid yields zero rather than asking for extremes of nothing.
        if(!stressResult.ConcreteStressField.HasStresses)
        {
            return Pressure.Zero;
        }

        (_, Pressure maxStress) = stressResult.ConcreteStressField.GetMaxStress();
        (_, Pressure minStress) = stressResult.ConcreteStressField.GetMinStress();
        // The larger magnitude wins and the sign is dropped. A max of +2 MPa and a min of -30 MPa
        // gives 30 MPa.
        return new(Math.Max(Math.Abs(maxStress.Pascals), Math.Abs(minStress.Pascals)), PressureUnit.Pascal);
    }

    /// <summary>Get maximum reinforcement stress directly from stored stresses</summary>
    private static Pressure GetMaxSteelStress(StressAnalysisResult stressResult)
    {
        // Starting at zero means a section without bars or strands reports zero, and the result is
        // never negative.
        double maxStress = 0;

        // Check lumped reinforcement stresses (from stored data)
        if(stressResult.LumpedReinforcementStresses.Count > 0)
        {
            // Both extremes are read because the largest magnitude may be compressive.
            ReinforcementStress maxRebarStress = stressResult.LumpedReinforcementStresses.GetMaxStress();
            ReinforcementStress minRebarStress = stressResult.LumpedReinforcementStresses.GetMinStress();
            maxStress = Math.Max(maxStress,
                Math.Max(Math.Abs(maxRebarStress.Stress.Pascals), Math.Abs(minRebarStress.Stress.Pascals)));
        }

        // Check strand stresses (from stored data)
        if(stressResult.StrandStresses.Count > 0)
        {
            // Strands share the same magnitude scale as bars, so the result is the largest across
            // both.
            ReinforcementStress maxStrandStress = stressResult.StrandStresses.GetMaxStress();
            ReinforcementStress minStrandStress = stressResult.StrandStresses.GetMinStress();
            maxStress = Math.Max(maxStress,
                Math.Max(Math.Abs(maxStrandStress.Stress.Pascals), Math.Abs(minStrandStress.Stress.Pascals)));
        }

        return new(maxStress, PressureUnit.Pascal);
    }
}
