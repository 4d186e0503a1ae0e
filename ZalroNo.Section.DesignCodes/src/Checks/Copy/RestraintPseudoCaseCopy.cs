/*
 * Builds the row labels for imposed-deformation pseudo load cases: fixed long-term and internal
 * labels, and early-age labels that carry the age in days.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Copy;

public static class RestraintPseudoCaseCopy
{
    public const string LongTerm = "Imposed deformation (long term)";
    public const string Internal = "Imposed deformation (internal restraint, early thermal)";

    /// <summary>
    /// t_days uses format 0.#, so 3 gives "t = 3 d" and 3.14 gives "t = 3.1 d". The current culture
    /// picks the decimal separator.
    /// </summary>
    public static string EarlyAge(double t_days)
        => $"Imposed deformation (early age, t = {t_days:0.#} d)";

    // Mechanism-aware labels for the worst-mechanism per-episode rows
    // (edge vs end restraint).
    public static string MechanismEarlyAge(bool isEdge, double t_days) =>
        $"Imposed deformation ({(isEdge ? "edge" : "end")} restraint, early age, t = {t_days:0.#} d)";

    public static string MechanismLongTerm(bool isEdge) =>
        "Imposed deformation (" + (isEdge ? "edge" : "end") + " restraint, long term)";
}
