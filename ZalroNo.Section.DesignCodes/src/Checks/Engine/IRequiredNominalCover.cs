namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The nominal cover the exposure requires, for the outermost bar diameter where one is known.</summary>
public interface IRequiredNominalCover
{
    double Required_mm(double? outermostDiameter_mm);
}
