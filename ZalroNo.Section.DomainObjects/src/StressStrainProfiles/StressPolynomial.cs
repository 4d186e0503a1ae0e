namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// A stress polynomial over a range of strain — constant, linear and quadratic terms — for
/// evaluating a stress–strain law analytically.
/// </summary>
public readonly record struct StressPolynomial(double Constant, double Linear, double Quadratic)
{
    /// <summary>The polynomial of no stress at all.</summary>
    public static StressPolynomial Zero => new(0, 0, 0);


    /// <summary>The constant polynomial of a uniform stress.</summary>
    public static StressPolynomial Uniform(double stress) => new(stress, 0, 0);


    /// <summary>The stress at a strain, by the polynomial's own terms.</summary>
    public double At(double strain) => Constant + strain * (Linear + strain * Quadratic);
}
