/*
 * Tests for two licence lookups that fall back to a file on disk when the network gives no answer:
 * the granted feature set, whose last answer is kept per machine, and the Beam licence check,
 * which reads a key file and a JSON entitlement from the folder. The network is stubbed in the
 * test by a route whose answer can be switched off and by an HTTP handler that answers every
 * request with one status code.
 */
using System.Net;
using Microsoft.Extensions.Time.Testing;
using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Trial;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Licensing.Tests;

public class GrantsAndQualifyingLicenseTests : TempFolderTest
{
    [Fact]
    public async Task Granted_features_fall_back_to_the_last_answer_only_on_the_machine_that_heard_it()
    {
        string path = Path.Combine(Dir, "features.bin");
        // The first refresh on machine-a succeeds and leaves its answer in features.bin for the
        // refreshes that follow.
        var route = new Route { Answer = new FeatureGrantsResponse([" Precast "]) };
        await new GrantedFeatures(route, "ZalroNo.Section", "a@b.example", new Machine("machine-a"), path)
            .RefreshAsync(CancellationToken.None);

        // From here on GetFeatureGrantsAsync fails with HttpRequestException.
        route.Answer = null; // the route goes down
        var here = await new GrantedFeatures(route, "ZalroNo.Section", "a@b.example", new Machine("machine-a"), path)
            .RefreshAsync(CancellationToken.None);
        var elsewhere = await new GrantedFeatures(route, "ZalroNo.Section", "a@b.example", new Machine("machine-b"), path)
            .RefreshAsync(CancellationToken.None);

        // The granted " Precast " is found as "precast".
        Assert.Contains("precast", here!); // trimmed, any case
        // machine-b reads the same file yet gets an empty set, not null.
        Assert.Empty(elsewhere!);
    }

    [Theory]
    [InlineData(HttpStatusCode.NotFound, 30, false)]          // the service knows no such key: the file is not asked
    [InlineData(HttpStatusCode.ServiceUnavailable, 30, true)] // no answer: the file's unexpired proof decides
    [InlineData(HttpStatusCode.ServiceUnavailable, -1, false)]// no answer, and the file's proof has expired
    public async Task Beam_license_is_held_on_the_networks_answer_else_on_the_files(HttpStatusCode status, int expiresInDays, bool held)
    {
        var now = new DateTimeOffset(2025, 3, 1, 8, 0, 0, TimeSpan.Zero);
        // The key file holds the key in lower case with spaces, while the JSON holds it upper case
        // with dashes; the held case shows the two still match.
        File.WriteAllText(Path.Combine(Dir, "beam.key"), "abcde fghjk mnpqr stuvw");
        File.WriteAllText(Path.Combine(Dir, "beam-entitlement.json"),
            $$"""{"entitlement":{"licenseKey":"ABCDE-FGHJK-MNPQR-STUVW","customer":"C","product":"Beam","seatCount":1,"expiry":"{{now.AddDays(expiresInDays):O}}"},"verifiedAt":"{{now:O}}"}""");
        using var http = new HttpClient(new Answering(status));

        Assert.Equal(held, await new BeamLicenseOnThisMachine(Dir, http, new FakeTimeProvider(now)).IsHeldAsync(CancellationToken.None));
    }

    sealed class Route : IFeatureGrantRoute
    {
        /// <summary>
        /// A public field, so the test can take the route down between refreshes.
        /// </summary>
        public FeatureGrantsResponse? Answer;

        public Task<FeatureGrantsResponse> GetFeatureGrantsAsync(FeatureGrantsRequest request, CancellationToken cancellationToken) =>
            Answer is { } answer ? Task.FromResult(answer) : Task.FromException<FeatureGrantsResponse>(new HttpRequestException("down"));
    }

    sealed class Answering(HttpStatusCode status) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status));
    }
}
