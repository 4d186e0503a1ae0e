using System.Reactive.Concurrency;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ReactiveUI;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>The active-context smart default for the user-entered strut angle (EN 1992-1-1 6.2.3(4)): of the
/// selected national annex's published floor and its prestress allowance, the practitioner gets the flattest
/// (highest floor), through the existing wiring: slice = DesignCode + IsPrestressed, default = Of(slice).</summary>
public static class FlattestStrutAngle
{
    /// <summary>The slice the nominal strut-angle box rebinds on - the design code (which carries the national
    /// annex) and the prestress branch.</summary>
    public static ScalarSliceBinder<(DesignCodeState DesignCode, bool IsPrestressed)> Binder(IEditableState stateStore, IReactiveObject host, IScheduler? scheduler = null) =>
        ScalarSliceBinder.For(stateStore, static s => (s.DesignCode, s.Prestressing.IsPrestressed), static (s, _) => s, host, scheduler);

    /// <summary>The slice's active-context strut-angle minimum (the annex's highest floor - the flattest, the
    /// smart default).</summary>
    public static double Of((DesignCodeState DesignCode, bool IsPrestressed) slice) => AnnexStrutAngle.Flattest(slice.DesignCode.CreateDesignCode().NationalAnnex, slice.IsPrestressed);
}
