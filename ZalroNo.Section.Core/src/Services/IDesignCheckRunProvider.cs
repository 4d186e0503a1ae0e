using System;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Helpers;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Observable of the latest design check <i>run</i>. Every 2D and 3D chart's render gates key
/// off this observable rather than owning it themselves, so every subscriber shares one stream
/// rather than standing up its own.
/// </summary>
public interface IDesignCheckRunProvider {
    /// <summary>
    /// Subscribe here rather than running checks per chart. Current serves a chart that renders
    /// before the first emission.
    /// </summary>
    IObservable<ZalroNo.Desktop.Reactive.Computed<DesignCheckRun>> Results { get; }
    ZalroNo.Desktop.Reactive.Computed<DesignCheckRun> Current { get; }
}
