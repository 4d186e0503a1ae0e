/*
 * Derives the four stress block factors from the concrete strength fck in megapascals. Alpha and
 * beta are step tables keyed by upper bounds. Eta and lambda are 1 and 0.8 up to 50 MPa and then
 * fall linearly. Any fck above 90 MPa throws ArgumentOutOfRangeException.
 */
namespace BeamEC2.Core.Material.Concrete;
using UnitsNet;

/// <summary>
/// Stress block factors. Using the current NCl NA2015 1.4.1 rules to 
/// account for larger concrete strength quality classes
/// </summary>
/// <param name="fck">The fck concrete strength quality</param>
public readonly record struct StressBlockFactors
{
    public StressBlockFactors(Pressure fck)
    {
        // A switch arm matches the first bound the strength does not exceed, so 52 MPa takes the
        // 55 row and gives 0.742.
        alpha = fck.Megapascals switch
        {
            <= 50d => 0.81,
            <= 55d => 0.742,
            <= 60d => 0.695,
            <= 70d => 0.637,
            <= 80d => 0.599,
            <= 90d => 0.583,
            _ => throw new ArgumentOutOfRangeException(nameof(fck))
        };

        beta = fck.Megapascals switch
        {
            <= 50d => 0.416,
            <= 55d => 0.392,
            <= 60d => 0.377,
            <= 70d => 0.362,
            <= 80d => 0.355,
            <= 90d => 0.353,
            _ => throw new ArgumentOutOfRangeException(nameof(fck))
        };

        // At 70 MPa, eta is 1 - 20/200 = 0.9 and lambda is 0.8 - 20/400 = 0.75.
        eta = fck.Megapascals switch
        {
            <= 50d => 1,
            <= 90d => 1 - (fck.Megapascals - 50) / 200,
            _ => throw new ArgumentOutOfRangeException(nameof(fck))
        };

        lambda = fck.Megapascals switch
        {
            <= 50d => 0.8,
            <= 90d => 0.8 - (fck.Megapascals - 50) / 400,
            _ => throw new ArgumentOutOfRangeException(nameof(fck))
        };
    }

    public double alpha { get; }
    public double beta { get; }
    public double eta { get; }
    public double lambda { get; }

    /// <summary>
    /// Lets callers unpack all four factors in one tuple assignment, in the order alpha, beta, eta,
    /// lambda.
    /// </summary>
    public void Deconstruct(out double alpha, out double beta, out double eta, out double lambda)
    {
        alpha = this.alpha;
        beta = this.beta;
        eta = this.eta;
        lambda = this.lambda;
    }
}
