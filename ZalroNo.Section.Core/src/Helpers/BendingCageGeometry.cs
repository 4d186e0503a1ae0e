/*
 * Enums for cage placement outcomes and throttled or immediate dispatch.
 */
namespace ZalroNo.Section.Core.Helpers;

public enum CagePlacement {
    WrapsTheRegion,
    InsetsTheRegion,
    FollowsTheBars,
    NotPlaceable,
}

public enum DispatchMode {
    Throttled,
    Immediate,
}
