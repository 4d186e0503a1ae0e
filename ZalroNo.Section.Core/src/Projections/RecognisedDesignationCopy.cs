namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The recognised-designation row's copy, shared by the editor and the picker: one sentence for the app that has never heard of the grade, and one link line for the app that has.
/// </summary>
public static class RecognisedDesignationCopy
{
    /// <summary>
    /// The editor and the picker share one heading, so the row reads the same in both places.
    /// </summary>
    public const string Heading = "Recognised designation";

    /// <param name="designation">The wire designation as it arrived.</param>
    public static string CallToAction(string designation) =>
        "Create " + designation + " as a custom grade";
}
