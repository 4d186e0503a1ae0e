using System.Globalization;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>A static class where all copy for axial tension is stored as string constants or methods</summary>
public static class ShearAxialTensionCopy
{
    /// <summary>Subscript for the strut angle</summary>
    public const string StatedStrutAngle = "The strut angle entered for the check.";

    /// <summary>Subscript for flattest strut angle</summary>
    public const string FlattestStrutAngle = "The flattest strut angle the annex allows.";

    /// <summary>Subscript for the steepest strut angle</summary>
    public const string SteepestStrutAngle2023 = "The steepest strut angle 8.2.3(4) allows.";

    /// <summary>Subscript for the flattest strut angle without axial force</summary>
    public const string FlattestStrutAngle2023 = "The flattest strut angle 8.2.3(4) allows without axial force.";

    /// <summary>Subscript for the flattest strut angle for class B or C concrete</summary>
    public const string FlattestStrutAngleForClassBOrC2023 =
        "The flattest strut angle 8.2.3(4) allows class B or C links without axial force.";

    /// <summary>Explains when cotθ_min is 1.0 due to no shear</summary>
    public const string NoShearUnderAxialTension =
        "With no shear force $N_{Ed}/|V_{Ed}|$ is unbounded, so $\\cot\\theta_{min}$ takes its floor of 1.0.";

    /// <summary>Explains the value of k_1, 0 in tension</summary>
    public static string K1InTension(double inTension, double inCompression) =>
        $"$k_1$ = {Format(inTension)} where $\\sigma_{{cp}}$ is tensile, {Format(inCompression)} in compression.";

    /// <summary>Explains that the tension reaches the member's tensile strength</summary>
    public static string TensionReachesTheTensileStrength(UnitsNet.Pressure sigma_t, UnitsNet.Pressure f_ctk005) =>
        $"$\\sigma_t = N_{{Ed}}/A_c$ = {sigma_t.Megapascals:0.00} MPa ≥ $f_{{ctk,0.05}}$ = {f_ctk005.Megapascals:0.00} MPa.";

    /// <summary>The flattest strut angle the annex allows, named in the output</summary>
    public static string FlattestWithinTheAnnex(double cotThetaMin, double cotThetaMax) =>
        "The flattest strut angle the annex allows in 6.2.3(2): " + AnnexRange(cotThetaMin, cotThetaMax) + ".";

    /// <summary>The steepest strut angle the annex allows, named in the output</summary>
    public static string SteepestWithinTheAnnex(double cotThetaMin, double cotThetaMax) =>
              "The steepest strut angle the annex allows in 6.2.3(2): " + AnnexRange(cotThetaMin, cotThetaMax) + ".";

    /// <summary>The angle range the annex allows, stated as the bound the angle is checked against</summary>
    private static string AnnexRange(double cotThetaMin, double cotThetaMax) =>
        $"${Trimmed(cotThetaMin)} ≤ \\cot\\theta ≤ {Trimmed(cotThetaMax)}$";

    /// <summary>Shortest form of decimal</summary>
    private static string Trimmed(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>Format a number in string</summary>
    private static string Format(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);
}
