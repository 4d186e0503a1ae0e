/*
 * Bundles the notional size, strengths, humidity, ages in days, cement class, geometry, drying
 * exposure and code version that the creep and shrinkage reports read.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using UnitsNet;

namespace ZalroNo.Section.Core.Services.Popups;

public sealed record CreepShrinkageReportInputs(
    double H0Mm,
    Pressure Fck,
    Pressure Fcm,
    double RH,
    double TDays,
    double T0Days,
    double TsDays,
    CementClass CementClass,
    GeometryState Geometry,
    DryingExposureSettings Exposure,
    CreepEvaluationAgeOrigin TOrigin,
    IEurocode2Version Version);
