namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// One equivalent rebar for the SLS stress estimator.
/// Y_mm is measured from the top fibre of the section (y positive downwards).
/// </summary>
public readonly record struct EstimatedBar(
    double Y_mm,            // distance from top fibre (y-axis downwards)
    double Area_mm2,
    double Diameter_mm);
