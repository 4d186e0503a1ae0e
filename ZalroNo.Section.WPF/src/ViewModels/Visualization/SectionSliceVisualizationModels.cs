/*
 * Immutable records that group load-case points into one set of categorized point lists per force
 * plane (Mx–N, My–N, Mx–My), together with context points carrying an id and limit state.
 */
using System;
using System.Collections.Generic;
using ZalroNo.Section.DomainObjects.LoadCases;
using SkiaSharp;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// X and Y are stored apart from N, Mx and My, and UtilizationPercent may be null.
/// </summary>
internal sealed record LoadCasePoint(
    string? Name,
    double X,
    double Y,
    double N_kN,
    double Mx_kNm,
    double My_kNm,
    double? UtilizationPercent)
{
}

internal sealed record SlsContextPoint(
    string? Name,
    double X,
    double Y,
    double N_kN,
    double Mx_kNm,
    double My_kNm,
    Guid Id,
    LimitState LimitState);

internal sealed record ChartCategoryData(
    List<LoadCasePoint> Safe,
    List<LoadCasePoint> Warning,
    List<LoadCasePoint> Failing,
    List<LoadCasePoint> Selected,
    List<LoadCasePoint> Governing,
    List<SlsContextPoint> SlsContext);

/// <summary>
/// The three planes share one record shape, and SelectedColor is nullable.
/// </summary>
internal sealed record SliceCategorizedData(
    ChartCategoryData MxN,
    ChartCategoryData MyN,
    ChartCategoryData MxMy,
    SKColor? SelectedColor);
