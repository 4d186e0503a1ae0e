/*
 * Records four serviceability results as Calculations: the cracked flag stored as a double, depth
 * x, and concrete and steel stress. Error sets all four to Default.
 */
using UnitsNet;
using BeamEC2.Core.Reporting;

namespace BeamEC2.Core.Domain.Analysis.Eurocode;

public record struct SLS_Results(
    Calculation<double> IsCracked, // boolean
    Calculation<Length> x, // m
    Calculation<Pressure> sigma_cc, // MPa
    Calculation<Pressure> sigma_s // MPa
    )
{
    public static SLS_Results Error { get; } = new(Calculation<double>.Default,
        Calculation<Length>.Default,
        Calculation<Pressure>.Default,
        Calculation<Pressure>.Default);
}
