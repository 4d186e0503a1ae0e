/*
 * Sends user feedback as one JSON POST to a configured endpoint, with attachments embedded as
 * base64. The outcome comes back as a success flag plus error text instead of an exception. One
 * static HttpClient is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZalroNo.Desktop;

public class FeedbackService
{
    private static readonly HttpClient HttpClient = new();
    private readonly FeedbackOptions _options;

    public FeedbackService(FeedbackOptions options)
    {
        _options = options;
    }

    public async Task<(bool Success, string? Error)> SubmitFeedbackAsync(
        string feedbackType,
        string subject,
        string description,
        string email,
        IReadOnlyList<FeedbackAttachment> attachments)
    {
        try
        {
            // For example, type Bug and subject Crash on save give "[Bug] Crash on save", then a
            // blank line and the description.
            var body = $"[{feedbackType}] {subject}\n\n{description}";

            var attachmentsPayload = attachments
                .Select(a => new
                {
                    fileName = a.FileName,
                    contentBase64 = Convert.ToBase64String(a.Content),
                    mimeType = a.MimeType
                })
                .ToArray();

            var payload = new
            {
                name = _options.SenderName,
                email = string.IsNullOrWhiteSpace(email) ? _options.DefaultEmail : email,
                company = feedbackType,
                message = body,
                attachments = attachmentsPayload
            };

            // The property names are already lowercase-first, so the camel-case policy leaves them
            // unchanged.
            var json = JsonSerializer.Serialize(payload, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync(_options.ApiEndpoint, content);

            if (response.IsSuccessStatusCode)
            {
                return (true, null);
            }

            // The failure text carries the numeric status and raw body, e.g. a 404 gives "Server
            // returned 404: " followed by the body.
            var errorBody = await response.Content.ReadAsStringAsync();
            return (false, $"Server returned {(int)response.StatusCode}: {errorBody}");
        }
        catch (HttpRequestException ex)
        {
            return (false, $"Network error: {ex.Message}");
        }
        catch (TaskCanceledException)
        {
            return (false, "Request timed out. Please try again.");
        }
        catch (Exception ex)
        {
            return (false, $"Unexpected error: {ex.Message}");
        }
    }
}
