using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Tests;

/// <summary>
/// The section core composed as ZalroNo.Section.WPF's App composes it: <c>AddSectionCoreServices</c> with the shell's
/// edit gate (here one that allows every edit), then the design check service without the fire rows.
/// UI work runs at once.
/// </summary>
internal static class SectionCore
{
    public static ServiceProvider Compose()
    {
        RxApp.MainThreadScheduler = ImmediateScheduler.Instance;
        var services = new ServiceCollection();
        services.AddSectionCoreServices(_ => new EditGate(new EveryEditAllowed()));
        services.AddSingleton(sp => new DesignCheckService(
            sp.GetRequiredService<ISectionAnalysisService>(),
            sp.GetRequiredService<ICoordinateConventionSource>())
        {
            ComputesFireRows = false,
        });
        return services.BuildServiceProvider();
    }

    /// <summary>A 16 mm bar's area, π·16²/4.</summary>
    public const double Bar16_mm2 = Math.PI * 16 * 16 / 4;

    /// <summary>
    /// The rectangular reinforced section of the analysis tests: 300 × 500 mm of C30/37 (origin at the
    /// bottom-left corner), three 16 mm bars 50 mm above the bottom face and three 50 mm below the top
    /// face, at x = 60, 150 and 240 mm; one ULS design force (M_x = 80 kNm, V_y = 50 kN) and one SLS
    /// characteristic design force (M_x = 20 kNm).
    /// </summary>
    public static ApplicationState RectangularReinforced()
    {
        var state = ApplicationState.CreateDefault();
        ImmutableList<ReinforcementBarState> bars =
        [
            ReinforcementBarState.Create(60, 50, 16), ReinforcementBarState.Create(150, 50, 16), ReinforcementBarState.Create(240, 50, 16),
            ReinforcementBarState.Create(60, 450, 16), ReinforcementBarState.Create(150, 450, 16), ReinforcementBarState.Create(240, 450, 16),
        ];
        return state.WithGeometry(RectangularGeometryState.Create(300, 500)) with
        {
            Reinforcement = state.Reinforcement with { Bars = bars },
            LoadCombinations = state.LoadCombinations with
            {
                Items =
                [
                    LoadCombinationState.Create("ULS design force", LimitState.ULS) with { Mx_kNm = 80, Vy_kN = 50 },
                    LoadCombinationState.Create("SLS characteristic design force", LimitState.SLS_Characteristic) with { Mx_kNm = 20 },
                ],
            },
        };
    }

    /// <summary>The first answer (not in flight) a provider's stream gives.</summary>
    public static T Answer<T>(IObservable<Computed<T>> stream, TimeSpan? within = null) where T : class =>
        stream.Where(c => !c.InFlight && c.Answer is not null)
            .Select(c => c.Answer!)
            .FirstAsync()
            .Timeout(within ?? TimeSpan.FromMinutes(2))
            .Wait();

    private sealed class EveryEditAllowed : IEditPermission
    {
        public string? RefusalReason => null;

        public IObservable<string?> RefusalReasonChanges { get; } = new BehaviorSubject<string?>(null);
    }
}
