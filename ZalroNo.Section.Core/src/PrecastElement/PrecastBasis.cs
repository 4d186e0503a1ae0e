using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The design basis a precast element is checked on: the design code and everything the
/// SLS, transfer and ULS criteria read from it. Grouped as one valid unit — changing the
/// design code carries a new safety class, and LRFD's release buckets take a relative
/// humidity — so the element holds one record rather than a field per value it may not
/// update atomically.
/// </summary>
public sealed record PrecastBasis(
    DesignCodeState DesignCode,
    StageHumidity RelativeHumidity,
    CementClass? CementClass,
    PrecastFreeEdges FreeEdges,
    DeflectionLimits DeflectionLimits,
    PermanentFactors PermanentFactors,
    StrandDetailing StrandDetailing) {

    /// <summary>
    /// The safety class that follows from the design code.
    /// </summary>
    public SafetyClass SafetyClass => DesignCode.ToSafetyClass();
}
