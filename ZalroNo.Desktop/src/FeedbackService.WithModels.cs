using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ZalroNo.Desktop;

/// <summary>
/// A file attachment for feedback submission.
/// </summary>
public sealed record FeedbackAttachment(string FileName, byte[] Content, string MimeType);

/// <summary>
/// Configuration options for the feedback service.
/// </summary>
public sealed record FeedbackOptions
{
    /// <summary>
    /// Gets the base URL of the ZalroNo Cloud API.
    /// </summary>
    public required string ApiEndpoint { get; init; }

    /// <summary>
    /// Gets the name of the sender.
    /// </summary>
    public required string SenderName { get; init; }

    /// <summary>
    /// Gets the default email address to use if not provided by the user.
    /// </summary>
    public string DefaultEmail { get; init; } = "noreply@feedback.example";
}

/// <summary>
/// Service for submitting feedback via ZalroNo Cloud API.
/// Handles form submission to the backend.
/// </summary>
public class FeedbackService
{
    /// <summary>
    /// One HttpClient is shared by all instances so connections are reused. Its default 100-second
    /// timeout surfaces as TaskCanceledException.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    private readonly FeedbackOptions _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="FeedbackService"/> class.
    /// </summary>
    /// <param name="options">The feedback configuration options.</param>
    public FeedbackService(FeedbackOptions options) => _options = options;

    /// <summary>
    /// Submits feedback to ZalroNo Cloud API.
    /// </summary>
    /// <param name="feedbackType">Type of feedback (Bug Report, Feature Request, etc.)</param>
    /// <param name="subject">Subject line</param>
    /// <param name="description">Detailed description</param>
    /// <param name="email">Optional email address for follow-up</param>
    /// <param name="attachments">Optional file attachments</param>
    /// <returns>Tuple: (success, errorMessage). Success=true with null errorMessage on success.</returns>
    public async Task<(bool Success, string? ErrorMessage)> SubmitFeedbackAsync(
        string feedbackType,
        string subject,
        string description,
        string email,
        IReadOnlyList<FeedbackAttachment> attachments)
    {
        try
        {
            // For example, type "Bug Report" and subject "Crash" give "[Bug Report] Crash", a
            // blank line, then the description.
            var detailedMessage = $"[{feedbackType}] {subject}\n\n{description}";

            // Attachments are Base64-encoded inline, which makes the body about a third larger. A
            // 3 MB file adds roughly 4 MB of text. An empty list serializes as an empty array.
            var attachmentData = attachments.Select(a => new
            {
                fileName = a.FileName,
                content = Convert.ToBase64String(a.Content),
                mimeType = a.MimeType,
            }).ToArray();

            // The anonymous member names are already camelCase, so the naming policy leaves them
            // as written. An email that is null, empty or whitespace is replaced by DefaultEmail.
            var payload = new
            {
                name = _options.SenderName,
                email = string.IsNullOrWhiteSpace(email) ? _options.DefaultEmail : email,
                feedbackType,
                message = detailedMessage,
                attachments = attachmentData,
            };

            var content = new StringContent(
                JsonSerializer.Serialize(payload, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                }),
                Encoding.UTF8,
                "application/json");

            // The payload is posted to ApiEndpoint exactly as configured, with no path appended.
            var response = await HttpClient.PostAsync(_options.ApiEndpoint, content);

            if (response.IsSuccessStatusCode)
                return (true, null);

            // The whole error body is read and placed in the returned message.
            var errorContent = await response.Content.ReadAsStringAsync();
            return (false, $"Server returned {(int)response.StatusCode}: {errorContent}");
        }
        catch (HttpRequestException ex)
        {
            return (false, $"Network error: {ex.Message}");
        }
        catch (TaskCanceledException)
        {
            // No cancellation token is passed, so this case comes from the client timeout.
            return (false, "Request timed out. Please try again.");
        }
        catch (Exception ex)
        {
            // Any other failure, such as a null attachments list, becomes a failed result instead
            // of throwing to the caller.
            return (false, $"Unexpected error: {ex.Message}");
        }
    }
}
