namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// A proper way to inform the user, that there is an autosave container present
/// </summary>
public abstract record AutosaveOffer
{
    /// <summary>
    /// The private constructor allows only the nested records to derive, so these three cases are
    /// the complete set.
    /// </summary>
    private AutosaveOffer()
    {
    }

    public sealed record Recovered : AutosaveOffer;
    /// <summary>
    /// Was declined for the given project file
    /// </summary>
    public sealed record Declined(string ProjectFile) : AutosaveOffer;
    public sealed record NothingToOpen : AutosaveOffer;
}
