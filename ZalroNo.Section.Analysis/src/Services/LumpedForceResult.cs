using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>The lumped integration's output: the resultant <see cref="SectionForces"/> (about the integrator's centroid parameters, seed included) plus the peak-strain reinforcement state the service logs. Both moment–curvature backends consume it.</summary>
/// <param name="MaxAbsSteelStrain">Largest <c>|strain|</c> over the lumped reinforcement, compressed bars included. Bonded strands are excluded from this peak.</param>
/// <param name="SigmaSteelMaxStrained">The stress in that bar; zero when no lumped bar is strained (e.g. an empty layout).</param>
public readonly record struct LumpedForceResult(SectionForces Forces, double MaxAbsSteelStrain, Pressure SigmaSteelMaxStrained);
