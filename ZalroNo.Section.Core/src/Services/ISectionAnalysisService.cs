/*
 * Moment-curvature at an angle in radians and a target axial force in kN; the result can be null.
 */
using System.Threading;
using System.Threading.Tasks;

using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Services;

public interface ISectionAnalysisService {
    Task<MomentCurvatureResults?> GetMomentCurvatureAsync(ConcreteSection section, double theta_rad, double n_target_kN, CancellationToken ct);
}
