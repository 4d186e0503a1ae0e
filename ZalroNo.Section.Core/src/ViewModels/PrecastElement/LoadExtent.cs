namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Where along the member a load acts.
/// </summary>
public abstract record LoadExtent
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so every extent is either
    /// At or Between.
    /// </summary>
    private LoadExtent()
    {
    }

    /// <summary>
    /// Acts at a point along the member.
    /// </summary>
    public sealed record At(double X_m) : LoadExtent;

    /// <summary>
    /// Acts over a span, along the whole member or only part of it.
    /// </summary>
    public sealed record Between(double Start_m, double End_m) : LoadExtent;
}
