using System;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Publishes the latest SLS stress results for the 2D/3D stress charts.
/// </summary>
public interface IStressResultsProvider {
    /// <summary>
    /// One shared stream for both stress charts; CurrentResults covers a render before the first
    /// value.
    /// </summary>
    IObservable<Computed<SlsStressResults>> StressResults { get; }

    /// <summary>Latest computed stress results (synchronous accessor used by initial-render guards).</summary>
    Computed<SlsStressResults> CurrentResults { get; }
}
