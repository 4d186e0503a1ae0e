using System.Reactive.Linq;

using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Services;

using ReactiveUI;

using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A member's moment, shear, axial and deflection diagram series, each with its reading text.
/// </summary>
public sealed record MemberDiagramReadings(
    CurveSeriesData Moment,
    CurveSeriesData Shear,
    CurveSeriesData Axial,
    CurveSeriesData Deflection,
    string MomentAt,
    string ShearAt,
    string AxialAt,
    string DeflectionAt)
{
    /// <summary>
    /// Shared placeholder reading. Its four series are null despite their non-nullable types, so
    /// check a reading against None before using any of its series.
    /// </summary>
    public static MemberDiagramReadings None { get; } = new(null!, null!, null!, null!, "", "", "", "");
}

/// <summary>
/// A formatted percent, the fraction used to draw its bar, and the colour band its utilization falls into.
/// </summary>
public sealed record QuantityStanding(string Percent, double Fraction, UtilizationBand Band);
