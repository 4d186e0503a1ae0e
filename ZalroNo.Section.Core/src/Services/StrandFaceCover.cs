/*
 * Works out, for one strand, how far the cover falls short of the requirement at the exposed face,
 * the nearest face and the sawn face. Each shortfall is the required minimum minus the clearance
 * actually provided, so a positive value means the cover is short. Governing compares these faces
 * to find the one with the largest shortfall, and can leave the nearest face out of the
 * comparison.
 */
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ReactiveUI;
using System;
using System.Linq;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// 一本のストランドの各面に対する「被り」。露出面・両端面・切断面のそれぞれについて、
/// 要求される被りと実際の被りから不足量を求める。
/// </summary>
public sealed record StrandFaceCover(
    Guid Id,
    double X_mm,
    double Y_mm,
    FaceClearances Clearances,
    CoverFix.CoverDemand Exposed,
    CalcValue<UnitsNet.Length> SplittingCover,
    CoverFix.CoverDemand Splitting)
{
    /// <summary>露出面の被りの不足[mm]。要求値から実被りを引いた値。</summary>
    public double ExposedShortfall_mm => Exposed.MinimumMm - Clearances.Exposed_mm;

    /// <summary>両端面（最寄りの面）の被りの不足[mm]。要求値から実被りを引いた値。</summary>
    public double SplittingShortfall_mm => Splitting.MinimumMm - Clearances.Nearest_mm;

    /// <summary>切断面の被りの不足[mm]。要求値から実被りを引いた値。</summary>
    public double SawnShortfall_mm => Splitting.MinimumMm - Clearances.Sawn_mm;

    /// <summary>
    /// 切断した後もデッキに残る方の被りが、不足と判定される場合は真。
    /// </summary>
    public bool IsShortAtTheSawnFace => Splitting.Minimum.IsShortAt(Clearances.Sawn_mm);

    /// <summary>
    /// 露出面・両端面・切断面のうち、不足が最大となる面を選び、その面の値を返す。
    /// </summary>
    /// <param name="splittingWaived">両端面を判定から外す場合は真。</param>
    public (double Shortfall_mm, double Clearance_mm) Governing(bool splittingWaived)
    {
        // GoverningFace chooses the face; the first element of its result is discarded here.
        var (_, shortfall, clearance) = this.GoverningFace(castFacesWaived: splittingWaived);
        return (shortfall, clearance);
    }

    /// <summary>
    /// Example: if the exposed face needs 40 and has 35 (shortfall 5), and the sawn face needs 45
    /// and has 30 (shortfall 15), the sawn face's tuple is returned.
    /// </summary>
    private (double Margin_mm, double Provided_mm, double Required_mm) GoverningFace(
        bool castFacesWaived)
    {
        // Every face tuple uses the same element names and order, so all of them fit in one array
        // for MaxBy.
        var exposedFace = (
            Shortfall: ExposedShortfall_mm,
            Clearance: Clearances.Exposed_mm,
            Required: Exposed.MinimumMm);

        // The sawn-face tuple is in both arrays, so the sawn face is compared whether or not the
        // nearest face is waived.
        var splittingFace = (
            Shortfall: SawnShortfall_mm,
            Clearance: Clearances.Sawn_mm,
            Required: Splitting.MinimumMm);

        // 両端面を外す場合は、露出面と切断面だけを比べる。
        var governingFace = castFacesWaived
            ? new[] { exposedFace, splittingFace }
            : new[]
                {
                    exposedFace,
                    (
                        Shortfall: SplittingShortfall_mm,
                        Clearance: Clearances.Nearest_mm,
                        Required: Splitting.MinimumMm
                    ),
                    splittingFace
                };

        // 不足が最大の面を選ぶ。
        return governingFace.MaxBy(f => f.Shortfall);
    }
}
