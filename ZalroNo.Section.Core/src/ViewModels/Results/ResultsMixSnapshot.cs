/*
 * Builds a single "Analysis.Completed" telemetry event from a design check run, merging mix
 * dimensions taken from the application state with the governing verdict, the governing check and
 * whether a capacity report exists. EmitOnce returns early when an event was already sent, when no
 * telemetry service is set, or when the verdict is NotCalculated. The flag is set only after those
 * checks, so a run with nothing verified leaves the one emission for a later run. ComputeGoverning
 * takes its verdict from the run verification and its check from the highest utilization among
 * results judged on utilization.
 */
using System.Linq;

using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Results;

internal sealed class ResultsMixSnapshot {
    private readonly ITelemetryService? _telemetryService;
    private bool _emitted;

    public ResultsMixSnapshot(ITelemetryService telemetryService) {
        _telemetryService = telemetryService;
    }

    public void EmitOnce(DesignCheckRun run) {
        if (_emitted) {
            return;
        }
        if (_telemetryService == null) {
            return;
        }

        GoverningResult governing = ComputeGoverning(run.Results);
        if (governing.Verdict == GoverningVerdict.NotCalculated) {
            return;
        }

        _emitted = true;
        // The governing entries are written into the mix dictionary by indexer, so a shared key
        // would take the governing value.
        var dict = BuildMixDimensions(run.Inputs.State);
        foreach (var (k, v) in ToDimensions(governing)) {
            dict[k] = v;
        }
        dict["CapacityReadout"] = CapacityReadout(run.Capacity);

        _telemetryService.TrackEvent("Analysis.Completed", dict);
    }

    internal static string CapacityReadout(CapacityReport? capacity) =>
        capacity is not null ? "Yes" : "No";

    internal static Dictionary<string, string> BuildMixDimensions(ApplicationState s) {
        // Slabs count reinforcement layers, other sections count individual bars.
        var barCount = s.IsSlab
            ? s.SlabReinforcement.Layers.Count
            : s.Reinforcement.Bars.Count;

        return new Dictionary<string, string> {
            ["SectionType"] = s.Geometry.SectionType,
            ["MemberType"] = s.MemberType.ToString(),
            ["NationalAnnex"] = s.DesignCode.NationalAnnexCode,
            ["EurocodeVersion"] = s.DesignCode.EurocodeVersionCode,
            ["HasPrestress"] = s.Prestressing.IsPrestressed.ToString(),
            ["ConcreteGrade"] = s.Concrete.Grade.Name,
            ["SteelGrade"] = s.Steel.Grade.Name,
            ["BarCountBucket"] = BucketBarCount(barCount)
        };
    }

    /// <summary>
    /// Arms are tried in order, so 4 gives "1-4", 5 and 8 give "5-8", 16 gives "9-16", and zero or
    /// a negative count gives "0".
    /// </summary>
    internal static string BucketBarCount(int count) => count switch {
        <= 0 => "0",
        <= 4 => "1-4",
        <= 8 => "5-8",
        <= 16 => "9-16",
        _ => "17+"
    };

    internal static Dictionary<string, string> BuildGoverningDimensions(IReadOnlyList<DesignCheckResult> results) {
        var governing = ComputeGoverning(results);
        return ToDimensions(governing);
    }

    private static Dictionary<string, string> ToDimensions(GoverningResult governing) {
        return new Dictionary<string, string> {
            ["GoverningVerdict"] = governing.Verdict.ToString(),
            ["GoverningCheck"] = governing.Check
        };
    }

    internal static GoverningResult ComputeGoverning(IReadOnlyList<DesignCheckResult> results) {
        // When no result qualifies, MaxBy yields null and the Check becomes "-".
        var highestUtilization = results
            .Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)
            .MaxBy(r => r.Utilization);

        // A RunVerification value not listed here throws rather than mapping to a verdict.
        var verdict = DesignRunVerificationProjection.Verify(results) switch {
            RunVerification.Failed => GoverningVerdict.Fail,
            RunVerification.Verified => GoverningVerdict.Pass,
            RunVerification.NothingVerified => GoverningVerdict.NotCalculated,
            var unknown => throw new System.Runtime.CompilerServices.SwitchExpressionException(unknown)
        };

        return new GoverningResult(verdict, highestUtilization?.CheckType.ToString() ?? "-");
    }

    internal readonly record struct GoverningResult(
        GoverningVerdict Verdict,
        string Check
    );

    internal enum GoverningVerdict {
        NotCalculated,
        Pass,
        Fail
    }
}
