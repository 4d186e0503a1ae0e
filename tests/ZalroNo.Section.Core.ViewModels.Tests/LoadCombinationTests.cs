/*
 * Exercises the Forces page's load combinations through Pages. One test builds a permanent and an
 * imposed basic load and reads the governing combination moment for each limit state. The other
 * starts from a hollow-core slab whose design force carries My and torque, switches the section to
 * a rectangle, and checks the notice built from consecutive store states. Each edit is followed by
 * a settle of the virtual clock, so derived rows are recomputed before any assertion reads them.
 */
using System.Reactive;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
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
        // Takes the largest Mx over all combination rows of one limit state, so the governing
        // combination wins; for ULS that is 1.35·100 + 1.5·50 = 210 kNm.
        double Governing(LimitState limitState) => page.MergedDesignForces
            .Where(r => r.Kind == DesignForceRowKind.Combination && r.LimitState == limitState)
            .Max(r => r.Mx_kNm);
        // G = 100 kNm, Q (category A: ψ0 0.7, ψ1 0.5, ψ2 0.3) = 50 kNm, recommended values.
        Assert.Equal(1.35 * 100 + 1.5 * 50, Governing(LimitState.ULS), 9);        // (6.10): 210
        Assert.Equal(100 + 50, Governing(LimitState.SLS_Characteristic), 9);       // 150
        Assert.Equal(100 + 0.5 * 50, Governing(LimitState.SLS_Frequent), 9);       // 125
        Assert.Equal(100 + 0.3 * 50, Governing(LimitState.SLS_QuasiPermanent), 9); // 115
    }

    [Fact]
    public void LeavingAHollowCoreSlabForABeamNamesTheForcesTheBeamDoesNotCarry()
    {
        using var pages = new Pages();
        // The rectangular reinforced state with hollow-core geometry, moved to the hollow-core
        // slab member type, is the starting point that the switch later leaves.
        pages.Store.LoadState(MemberTypeTransition.To(SectionCore.RectangularReinforced().WithGeometry(HollowCoreGeometryState.CreateDefault()),
            MemberType.HollowCoreSlab), new SessionOrigin.NewProject());
        var forces = pages.Forces();
        pages.Run(forces.DesignForces.AddDesignForceCommand, Unit.Default);
        // A nonzero My and T give the switch one force to remove and one to keep.
        forces.DesignForces.LoadCombinations[0].My_kNm = 5;
        forces.DesignForces.LoadCombinations[0].T_kNm = 2;
        pages.Settle();
        // Buffer(2, 1) pairs each emitted state with the one before it. The Where drops the lone
        // buffer left at completion, and a pair can yield a null notice.
        var notices = new List<string?>();
        // Paired as the shell pairs the store's emissions for its toast.
        using var _ = pages.Store.StateChanges.Buffer(count: 2, skip: 1).Where(pair => pair.Count == 2)
            .Subscribe(pair => notices.Add(OutOfScopeForcesNotice.For(pair[0], pair[1], pages.Get<ICoordinateConventionSource>().Current)));

        // A rectangle is a beam: its My goes, its torque stays, and the notice says so.
        pages.Store.SwitchSectionType(SectionShapes.DisplayName(SectionShape.Rectangular));
        pages.Settle();
        // Only the message's start and end are checked, leaving the named component's wording
        // between them free.
        Assert.Contains(notices, n => n is not null && n.StartsWith("Removed M") && n.EndsWith("not part of a beam's design scope."));
    }
}
