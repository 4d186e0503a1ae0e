namespace ZalroNo.Section.Core.Services;

/// <summary>
/// A carried-over suggestion for the feedback tool's next opening: the category the author should
/// probably start from, the subject the request already names, and whether the project opens
/// attached.
/// </summary>
public sealed record FeedbackPrefill(
    string FeedbackType,
    string Subject,
    bool AttachProject)
{
    /// <summary>
    /// Blank opens on General with an empty subject and no project attached. ProductRequest trims
    /// its query: "  beam  " gives "Product request: beam", and a blank query gives "Product
    /// request".
    /// </summary>
    public static FeedbackPrefill Blank { get; } = new("General", string.Empty, false);

    /// <summary>
    /// The prefill behind an assistant expression that routed to customer service instead of doing
    /// the work: an unrecognized change becomes a Product feature request.
    /// </summary>
    public static FeedbackPrefill ProductRequest(string query) => new(
        "Feature",
        string.IsNullOrWhiteSpace(query) ? "Product request" : $"Product request: {query.Trim()}",
        AttachProject: false);
}
