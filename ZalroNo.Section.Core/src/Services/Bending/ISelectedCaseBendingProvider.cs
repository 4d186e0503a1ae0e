using System;

using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services.Bending;

/// <summary>The section's bending in the selected load case.</summary>
public interface ISelectedCaseBendingProvider : IDemandGated {
    /// <summary>
    /// Gated by demand; Current gives the latest value without subscribing.
    /// </summary>
    IObservable<Computed<SelectedCaseBending>> Bending { get; }
    Computed<SelectedCaseBending> Current { get; }
}
