namespace ZalroNo.Section.Member;

/// <summary>
/// The flavor of a φ calibration: anchored at a single stage, or between
/// an earlier and a later stage.
/// </summary>
public abstract record PhiCalibration
{
    /// <summary>
    /// This constructor is private, so By and Between are the only types that can derive from
    /// PhiCalibration.
    /// </summary>
    private PhiCalibration(double ec2Phi)
    {
        Ec2Phi = ec2Phi;
    }

    public double Ec2Phi { get; }

    public sealed record By(Stage Typed, double Ec2Phi) : PhiCalibration(Ec2Phi);
    public sealed record Between(Stage Earlier, Stage Later, double Ec2Phi) : PhiCalibration(Ec2Phi);
}
