using System;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A lap between two reinforcement bars, identified by their ids.
/// </summary>
public sealed record BarLap(Guid First, Guid Second);
