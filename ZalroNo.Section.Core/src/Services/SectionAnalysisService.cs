/*
 * Runs a section's moment-curvature analysis on a thread-pool task, checking cancellation before
 * starting and passing the token into the diagram calculation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Services;

public class SectionAnalysisService : ISectionAnalysisService
{
    public async Task<MomentCurvatureResults?> GetMomentCurvatureAsync(ConcreteSection section, double theta_rad, double n_target_kN, CancellationToken ct)
    {
        return await Task.Run<MomentCurvatureResults?>(() =>
        {
            using var logTime = PerformanceLogger.Time("Analysis.GetMomentCurvature");
            ct.ThrowIfCancellationRequested();

            // A section without lumped reinforcement yields null instead of a diagram.
            if (section.LumpedReinforcementGeometries.Count == 0)
                return null;

            // Plain kN and radian inputs become UnitsNet quantities here.
            var n_target = UnitsNet.Force.FromKilonewtons(n_target_kN);
            return section.GetMomentCurvatureDiagram(UnitsNet.Angle.FromRadians(theta_rad), n_target, ct);
        }, ct);
    }
}
