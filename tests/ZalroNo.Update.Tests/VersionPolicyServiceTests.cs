/*
 * Checks VersionPolicyService against policy files served by a local static file server. The
 * theory writes one policy per case, runs the service as version 1.2.0 with no initial delay, and
 * compares the first published evaluation with the expected level, required version and days left.
 * The second test reads a policy once, then shows that a new service for the same product still
 * applies it when the server is gone.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using StaticFileHost;

namespace ZalroNo.Update.Tests;

public class VersionPolicyServiceTests
{
    public VersionPolicyServiceTests() => TestMachine.Use();

    [Theory]
    // Below the minimum with a hard level: the version may not run and must update to 1.4.0.
    [InlineData("HardMinimum", "1.4.0", null, null, false, true, "HardMinimum", "1.4.0", null)]
    // A soft minimum still runs but warns.
    [InlineData("SoftMinimum", "1.4.0", null, null, true, true, "SoftMinimum", "1.4.0", null)]
    // In the grace period a hard minimum runs on: 36 h left rounds up to 2 days.
    [InlineData("HardMinimum", "1.4.0", null, 36, true, true, "HardMinimum", "1.4.0", 2)]
    // Above the minimum but below the warning version: a recommendation only.
    [InlineData("HardMinimum", "1.0.0", "1.3.0", null, true, true, "Warning", "1.3.0", null)]
    // At or above both: allowed, nothing shown.
    [InlineData("HardMinimum", "1.2.0", "1.2.0", null, true, false, "None", "0.0.0", null)]
    public async Task EvaluatesTheRunningVersionAgainstThePolicyServed(
        string level, string minimum, string? warning, int? graceHours,
        bool allowed, bool showWarning, string expectedLevel, string required, int? daysRemaining)
    {
        using var host = new StaticFileServer();
        // Without grace hours the field is JSON null; otherwise it is a round-trip ("O") timestamp
        // that many hours from now.
        var grace = graceHours is { } h ? $"\"{DateTimeOffset.UtcNow.AddHours(h):O}\"" : "null";
        // A missing warning version is also written as JSON null, not as a quoted string.
        var warningJson = warning is null ? "null" : $"\"{warning}\"";
        File.WriteAllText(Path.Combine(host.Root, "version-policy.json"),
            $$"""{ "minimumVersion": "{{minimum}}", "warningVersion": {{warningJson}}, "graceEndDate": {{grace}}, "enforcementLevel": "{{level}}", "message": "Please update" }""");

        // Every case is measured against 1.2.0: a minimum of 1.4.0 lies above it, while a minimum
        // of 1.0.0 with a warning of 1.3.0 puts it between the two.
        using var service = new VersionPolicyService(
            new VersionPolicyOptions { PolicyUrl = host.Url + "version-policy.json", ProductName = "Policy" + Guid.NewGuid(), InitialDelay = TimeSpan.Zero },
            NullLogger<VersionPolicyService>.Instance, "1.2.0");

        var evaluation = await service.PolicyEvaluation.FirstAsync().Timeout(TimeSpan.FromSeconds(10));

        Assert.Equal((allowed, showWarning, Enum.Parse<EnforcementLevel>(expectedLevel), required, daysRemaining),
            (evaluation.IsAllowed, evaluation.ShowWarning, evaluation.EnforcementLevel, evaluation.RequiredVersion, evaluation.DaysRemaining));
        // The published evaluation is the very object that CurrentEvaluation holds afterwards.
        Assert.Same(evaluation, service.CurrentEvaluation);
    }

    [Fact]
    public async Task TheLastPolicyReadStillAppliesWhenTheServerIsGone()
    {
        // Both services share this fresh product name, so the offline one finds what the online
        // one stored and nothing from other runs.
        var product = "Policy" + Guid.NewGuid();
        var options = new VersionPolicyOptions { ProductName = product, InitialDelay = TimeSpan.Zero, PolicyUrl = "" };
        using (var host = new StaticFileServer())
        {
            File.WriteAllText(Path.Combine(host.Root, "p.json"), """{ "minimumVersion": "2.0.0", "enforcementLevel": "HardMinimum" }""");
            using var online = new VersionPolicyService(options with { PolicyUrl = host.Url + "p.json" }, NullLogger<VersionPolicyService>.Instance, "1.0.0");
            // Waiting for the first evaluation makes sure the policy was read before the host is
            // disposed.
            await online.PolicyEvaluation.FirstAsync().Timeout(TimeSpan.FromSeconds(10));
        }

        using var offline = new VersionPolicyService(options with { PolicyUrl = "http://127.0.0.1:9/p.json" }, NullLogger<VersionPolicyService>.Instance, "1.0.0");
        // The longer timeout leaves room for the failed request to the unreachable address.
        var evaluation = await offline.PolicyEvaluation.FirstAsync().Timeout(TimeSpan.FromSeconds(20));

        // The running 1.0.0 is below the stored hard minimum of 2.0.0, so it is not allowed to
        // run.
        Assert.False(evaluation.IsAllowed);
        Assert.Equal("2.0.0", evaluation.RequiredVersion);
    }
}
