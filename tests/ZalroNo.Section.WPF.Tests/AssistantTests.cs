using System.Reactive.Linq;
using GeminiEndpoint;
using ZalroNo.Section.Core.AI;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.AI;

namespace ZalroNo.Section.WPF.Tests;

public sealed class AssistantTests : IDisposable
{
    private readonly string? _baseUrl = Environment.GetEnvironmentVariable("GOOGLE_GEMINI_BASE_URL");

    public void Dispose() => Environment.SetEnvironmentVariable("GOOGLE_GEMINI_BASE_URL", _baseUrl);

    /// <summary>
    /// The assistant pane App composes: with no key in the settings it reports itself unconfigured and sends
    /// nothing; with the key set, a message goes to the model (here an echo model on this machine, which
    /// GOOGLE_GEMINI_BASE_URL names) with the key and the section tools, and its answer shows in the conversation.
    /// </summary>
    [Fact]
    public async Task AMessageReachesTheModelOnceAKeyIsSetAndItsAnswerShows()
    {
        using var model = new GeminiEndpointServer();
        Environment.SetEnvironmentVariable("GOOGLE_GEMINI_BASE_URL", model.Address.ToString());
        using var app = new SectionApp();
        var chat = app.Get<ChatViewModel>();
        chat.InputText = "What loads are defined?";

        Assert.False(chat.IsConfigured);
        Assert.False(await chat.SendCommand.CanExecute.FirstAsync());

        app.Get<IAppSettingsService>().SetGeminiApiKey(" test-key ");
        Assert.True(chat.IsConfigured);
        await chat.SendCommand.Execute();

        var request = Assert.Single(model.Received);
        Assert.Equal("/v1beta/models/gemini-2.5-flash:generateContent?key=test-key", request.PathAndQuery);
        Assert.Contains(request.Body["tools"]![0]!["functionDeclarations"]!.AsArray(), f => f!["name"]!.GetValue<string>() == "SetSectionType");
        Assert.Equal(
            [(ChatRole.User, "What loads are defined?"), (ChatRole.Assistant, "What loads are defined?")],
            chat.Messages.Select(m => (m.Role, m.Content)));
    }
}
