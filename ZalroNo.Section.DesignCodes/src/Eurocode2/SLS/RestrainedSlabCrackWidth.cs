using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The restrained slab's crack width at the first cracking (early age) and at the established pattern it settles to
/// (long term).
/// </summary>
public sealed record SlsRestraintCrackWidthResult(
    SlsRestraintCrackWidthEpisodeResult EarlyAge,
    SlsRestraintCrackWidthEpisodeResult LongTerm)
    : IPopupDesignResult
{
    /// <summary>The episode with the higher utilization; the long-term one when they are equal.</summary>
    public SlsRestraintCrackWidthEpisodeResult Governing
        => EarlyAge.Utilization.Ratio > LongTerm.Utilization.Ratio ? EarlyAge : LongTerm;

    /// <summary>Whether the early-age episode governs.</summary>
    public bool EarlyAgeGoverns => ReferenceEquals(Governing, EarlyAge);

    /// <summary>The governing crack width against its limit, as the utilization ratio the limit-state menu groups on.</summary>
    public Expr UtilizationExpr => Governing.Utilization.Eta;

    /// <summary>The governing crack width against its limit, as a ratio.</summary>
    public double UtilizationRatio => Governing.Utilization.Ratio;

    /// <summary>Whether the governing crack width is within its limit.</summary>
    public bool IsPassing => Governing.Utilization.IsPassing;
}

/// <summary>
/// The SLS stress walk — build one <see cref="StressReading"/> of the design's bar stress, concrete stress, or the
/// bar stress in the crack, on the walker this code's SLS checks share, each agreed back against the solver before it
/// is shown.
/// </summary>
/// <remarks>
/// Where the section cannot be walked (no reinforced elastic section, or one read on strands) the solver's value is
/// returned as <see cref="StressReading.Stated"/>, unwalked.
/// </remarks>
public static class SlsStressWalk
{
    /// <summary>
    /// This name goes to the agreement check, so a mismatch report says which walk produced it.
    /// </summary>
    private const string WalkName = "SLS stress walk";

    private const string CrackWalkName = "crack width stress walk";

    /// <summary>The design's concrete compressive stress for the characteristic combination (EC2 Table 7.1N), on the
    /// modulus at loading.</summary>
    public static StressReading CharacteristicConcreteCompression(
        StressAnalysisResult result, DesignActions actions, SectionAxisLetters axes, PerMetreUnits units)
        => ConcreteCompression(result, actions, StressActions.Characteristic, axes, units,
            section => AtLoading(section, modulusExplanation: null), ExprNote.None);

    /// <summary>The design's concrete compressive stress for the quasi-permanent combination (EC2 Table 7.1N), on the
    /// modulus at loading (EC2 3.1.4(2)) or on the effective long-term modulus (EC2 7.4.3(5)), as
    /// <paramref name="stiffness"/> selects.</summary>
    public static StressReading QuasiPermanentConcreteCompression(
        StressAnalysisResult result, DesignActions actions, SectionAxisLetters axes, PerMetreUnits units,
        ConcreteStiffness stiffness)
        => stiffness switch
        {
            ConcreteStiffness.AtLoading =>
                ConcreteCompression(result, actions, StressActions.QuasiPermanent, axes, units, section =>
                    AtLoading(section,
                        "The modulus at loading: EC2 §3.1.4(2) reads the quasi-permanent stress at the age the load is applied."),
                    new ExprNote.Surface("The stress at loading, on $E_{cm}$ whatever the creep setting: EC2 §7.2(3) tests it at the loading age of §3.1.4(2) to decide whether creep is linear.")),
            ConcreteStiffness.LongTerm longTerm =>
                ConcreteCompression(result, actions, StressActions.QuasiPermanent, axes, units,
                    section => WalkedModulus.Of(longTerm),
                    new ExprNote.Surface("The long-term stress, on $E_{\\mathrm{c,eff}} = E_{\\mathrm{cm}}/(1 + \\varphi)$: EC2 §7.4.3(5) reads a sustained load on the effective modulus."))
        };

    /// <summary>The design's bar stress for the characteristic combination (EC2 Table 7.1N), at the most tensile bar.</summary>
    public static StressReading BarStress(
        StressAnalysisResult result, DesignActions actions, SectionAxisLetters axes, PerMetreUnits units)
    {
        // No tensile bar means there is no bar stress to report, so this returns null. Concrete
        // compression instead falls back to a zero reading.
        if (SlsStressReadings.MostTensileBar(result) is not { } bar)
            return null;
        // The solver's stress is built before any walk. It is both the fallback when the section
        // cannot be walked and the reference the walked value is agreed against.
        var solved = new StressReading.Stated(bar.Stress);
        if (ReinforcedConcrete(result) is not { } section)
            return solved;

        // The characteristic bar stress, walked on the modulus at loading.
        var walker = WalkerOn(section, actions, StressActions.Characteristic, axes, units,
            AtLoading(section, modulusExplanation: null));
        var (barStress, conversion) = walker.BarStressAt(bar.Location);
        var step = Expr.Step("σ_s", barStress, "Maximum steel tensile stress", conversion);
        // The walk name separates this check's disagreements from those of the crack-width walk.
        // The part noun says whether steel or concrete was compared.
        return ElasticStressWalker.Agreed(walker.Finish(step), solved, walkName: WalkName, material: "steel");
    }

    /// <summary>The bar stress in the crack, walked on the cracked section of <paramref name="origin"/> and agreed
    /// against <paramref name="solved"/>; <paramref name="solved"/> itself when the cracked section cannot be walked.</summary>
    internal static StressReading InTheCrack(
        SteelStressOrigin.OnTheCrackedSection origin, StressReading.Stated solved,
        CrackTreeLeaves leaves)
    {
        var walk = origin.Walk;
        // The cracked walk reuses the section, actions, axes, units and combination stored on the
        // origin rather than taking new ones. The stress in the crack is therefore read under the
        // same inputs that located the bar.
        var cracked = ElasticStressWalker.OnTheCrackTree(
            walk.Section, walk.Actions.N, walk.Actions.Mx, walk.Actions.My, walk.Axes, walk.Units,
            walk.Combination, leaves);
        // Null means the crack tree cannot be walked for this section, so the solver's value is
        // shown unwalked.
        if (cracked is null)
            return solved;
        // The origin names the bar, so the crack stress is read at that bar. It is not searched
        // again for the most tensile one.
        var (stress, conversion) = cracked.BarStressAt(origin.Bar);
        var step = Expr.Step("σ_s", stress, "Steel stress in the crack", conversion);
        return ElasticStressWalker.Agreed(cracked.Finish(step), solved, walkName: CrackWalkName, material: "steel");
    }

    // The concrete compressive stress for one combination, agreed back against the stress the analysis reports; zero
    // when the analysis reports none.
    private static StressReading ConcreteCompression(
        StressAnalysisResult result, DesignActions actions, StressActions combination,
        SectionAxisLetters axes, PerMetreUnits units, Func<ElasticSectionState, WalkedModulus> modulus,
        ExprNote stressNote)
    {
        // No compression reported gives a zero stated reading, not null. The concrete checks
        // therefore always get a value.
        if (SlsStressReadings.ConcreteCompression(result) is not { } stated)
            return new StressReading.Stated(Pressure.Zero);
        var solved = new StressReading.Stated(stated);
        if (ReinforcedConcrete(result) is not { } section)
            return solved;

        // The modulus comes from a delegate evaluated on the section, so each caller picks E_cm at
        // loading or the long-term effective modulus without this method knowing which.
        var walker = WalkerOn(section, actions, combination, axes, units, modulus(section));
        var (fibreStress, conversion) = walker.ConcreteCompressionAtTheFibre([]);
        // The note is attached to this step only. Under the long-term stiffness it marks the
        // stress as read on the effective modulus.
        var step = Expr.Step("σ_c", fibreStress, "Maximum concrete compressive stress", conversion).Noted(stressNote);
        return ElasticStressWalker.Agreed(walker.Finish(step), solved, walkName: WalkName, material: "concrete");
    }

    // The elastic section the walk reads, when it is not read on strands and holds only bars; otherwise null.
    private static ElasticSectionState ReinforcedConcrete(StressAnalysisResult result)
        => !result.ReadOnStrands && result.ElasticSection is { } section && ElasticStressWalker.HoldsOnlyBars(section)
            ? section
            : null;

    // The elastic stress walker for one of this code's SLS stress checks, on the given modulus.
    private static ElasticStressWalker WalkerOn(
        ElasticSectionState section, DesignActions actions, StressActions combination,
        SectionAxisLetters axes, PerMetreUnits units, WalkedModulus modulus)
        => new(section,
            actions.N, actions.Mx, actions.My, axes, units,
            modulus,
            combination, listsTheActions: true);

    // E_cm at loading, taken from whichever kind of elastic section the walk is given.
    private static WalkedModulus AtLoading(ElasticSectionState section, string modulusExplanation)
    {
        // The switch has no default arm. An elastic section of any other kind throws at run time
        // instead of yielding a modulus.
        Pressure modulus = section switch
        {
            ElasticSectionState.Cracked cracked => cracked.ConcreteModulus,
            ElasticSectionState.Uncracked uncracked => uncracked.ConcreteModulus,
            ElasticSectionState.UniformlyStressed uniform => uniform.ConcreteModulus
        };
        // E_cm is shown in gigapascals. The characteristic checks pass a null explanation, while
        // the quasi-permanent check passes its clause reason.
        return WalkedModulus.AtLoading(Expr.Var("E_cm", modulus, PressureUnit.Gigapascal) with
        {
            Label = "concrete elastic modulus",
            Explanation = modulusExplanation
        });
    }
}
