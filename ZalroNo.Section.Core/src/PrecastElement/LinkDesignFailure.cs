/*
 * Immutable record pairing a design check result with an optional station and a reason string.
 */
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

internal sealed record LinkDesignFailure(
    double? Station_m,
    DesignCheckResult Row,
    string Reason);
