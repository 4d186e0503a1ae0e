/*
 * Holds the φ and ε_cs shown for a stage, with optional calibration.
 */
namespace ZalroNo.Section.Member;

public sealed record ShownAgeing(
    double Phi,
    double EpsCs_permille,
    PhiCalibration? Calibration = null);
