/*
 * Enters two basic loads on the forces page, 100 kNm of the default kind and 50 kNm imposed in
 * category A, and checks the largest combined moment for each limit state against the EN 1990
 * combinations.
 */
using System.Reactive;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class LoadCombinationTests
{
    [Fact]
    public void BasicLoadsGiveTheirEn1990Combinations()
    {
        using var pages = new Pages();
        var page = pages.Forces();
        pages.Settle();
        var loads = page.CharacteristicLoads;
        pages.Run(loads.AddBasicLoadCommand, Unit.Default);
        pages.Run(loads.AddBasicLoadCommand, Unit.Default);
        loads.BasicLoads[0].Mx_kNm = 100;
        loads.BasicLoads[1].Kind = LoadActionKind.Imposed;
        pages.Settle();
        loads.BasicLoads[1].ImposedCategory = ImposedCategory.CategoryA;
        loads.BasicLoads[1].Mx_kNm = 50;
        pages.Settle();
        // The largest Mx among combination rows for the given limit state; other row kinds are
        // left out.
        double Governing(LimitState limitState) => page.MergedDesignForces
            .Where(r => r.Kind == DesignForceRowKind.Combination && r.LimitState == limitState)
            .Max(r => r.Mx_kNm);
        // G = 100 kNm, Q (category A: ψ0 0.7, ψ1 0.5, ψ2 0.3) = 50 kNm, recommended values.
        Assert.Equal(1.35 * 100 + 1.5 * 50, Governing(LimitState.ULS), 9);        // (6.10): 210
        Assert.Equal(100 + 50, Governing(LimitState.SLS_Characteristic), 9);       // 150
        Assert.Equal(100 + 0.5 * 50, Governing(LimitState.SLS_Frequent), 9);       // 125
        Assert.Equal(100 + 0.3 * 50, Governing(LimitState.SLS_QuasiPermanent), 9); // 115
    }
}
