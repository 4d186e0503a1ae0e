/*
 * Bundles the results of one serviceability check of a cross-section into a single immutable
 * value. Most quantities are stored as typed Calculation values, and each of the two
 * tensed-concrete curvatures also keeps its load and shrinkage parts as plain doubles beside it.
 * The static Error instance lets a caller return this type even when no real result exists.
 */
using BeamEC2.Core.Domain.Analysis.Eurocode;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

/// <summary>
/// As a positional record struct, this is a value type that gets memberwise equality over all
/// twenty parameters. Comparing a result with Error therefore checks every member. A changed copy
/// can be made with a with-expression, and the original stays unchanged.
/// </summary>
public record struct SLS_CrossSectionCalculation(Calculation<double> IsCracked,
                                                 Calculation<Length> x_I,
                                                 Calculation<Length> x_II,
                                                 Calculation<AreaMomentOfInertia> I_y,
                                                 Calculation<Pressure> sigma_cc_I,
                                                 Calculation<Pressure> sigma_cc_II_max,
                                                 Calculation<Pressure> sigma_cc_II_min,
                                                 Calculation<Pressure> sigma_s_I,
                                                 Calculation<Pressure> sigma_s_II,
                                                 Calculation<double> Curvature_load_I,
                                                 Calculation<double> Curvature_shrinkage_I,
                                                 Calculation<double> Curvature_inclTensedConc,
                                                 double Curvature_inclTensedConc_load,
                                                 double Curvature_inclTensedConc_shrinkage,
                                                 Calculation<double> Curvature_exclTensedConc,
                                                 double Curvature_exclTensedConc_load,
                                                 double Curvature_exclTensedConc_shrinkage,
                                                 Torque M_total,
                                                 SLS_Results Results,
                                                 Calculation<double> zeta)
{
    // Fallback returned when a check cannot be completed. Every Calculation is its Default, the
    // curvature parts are zero and M_total is the default Torque. Check against this value instead
    // of reading these zeros as real results.
    public static SLS_CrossSectionCalculation Error { get; } = new(Calculation<double>.Default,
                                                                   Calculation<Length>.Default,
                                                                   Calculation<Length>.Default,
                                                                   Calculation<AreaMomentOfInertia>.Default,
                                                                   Calculation<Pressure>.Default,
                                                                   Calculation<Pressure>.Default,
                                                                   Calculation<Pressure>.Default,
                                                                   Calculation<Pressure>.Default,
                                                                   Calculation<Pressure>.Default,
                                                                   Calculation<double>.Default,
                                                                   Calculation<double>.Default,
                                                                   Calculation<double>.Default,
                                                                   0,
                                                                   0,
                                                                   Calculation<double>.Default,
                                                                   0,
                                                                   0,
                                                                   default,
                                                                   SLS_Results.Error,
                                                                   Calculation<double>.Default);
}
