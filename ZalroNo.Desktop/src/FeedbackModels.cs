/*
 * Settings and attachment data for sending feedback; the default email is used when the user gives
 * no address.
 */
namespace ZalroNo.Desktop;

public sealed record FeedbackOptions
{
    public required string ApiEndpoint { get; init; }
    public required string SenderName { get; init; }
    public string DefaultEmail { get; init; } = "noreply@mailer.example";
}

public sealed record FeedbackAttachment(
    string FileName,
    byte[] Content,
    string MimeType);
