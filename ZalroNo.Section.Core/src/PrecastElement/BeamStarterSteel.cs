using System.Collections.Immutable;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// What a newly placed parametric beam carries before the member-level oracle is consulted.
/// </summary>
internal sealed record BeamStarterSteel(
    ReinforcementState Reinforcement,
    StirrupState Stirrups,
    ImmutableList<LinkZone> LinkZones);
