using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using Serilog;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Walks an elastic section's stresses back through the formulas they are computed from, so the
/// expression presented is the one that was solved for — found with the materials, the section and
/// the actions under Eurocode 2's own ratios and balances.
/// </summary>
/// <remarks>
/// Every walk ends in a stress that must reproduce what the solver found for that same stress
/// (<see cref="Agreed"/>); where it does not, the stress keeps the solver's value and the
/// disagreement is logged.
/// </remarks>
internal sealed partial class ElasticStressWalker
{
    /// <summary>The relative agreement a walked stress must reach against the solved one.</summary>
    private const double AgreementRel = 1e-06;

    /// <summary>The absolute agreement, in MPa, admitted where the solved stress is near zero.</summary>
    private const double AgreementFloor_MPa = 1e-06;

    private readonly ElasticSectionState _section;
    private readonly UnitsNet.Force _n;
    private readonly UnitsNet.Torque _mx;
    private readonly UnitsNet.Torque _my;
    private readonly ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.SectionAxisLetters _axes;
    private readonly ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits _units;
    private readonly bool _listsTheActions;
    private readonly StressActions _actions;
    private readonly IReadOnlyList<Family> _families;
    /// <summary>
    /// Set only by PrestressedUncracked, so ReadsAFibre is meaningful only after
    /// ConcreteCompressionAtTheFibre has run.
    /// </summary>
    private bool _readsNoGradient;
    private Expr? _neutralAxisMoment;
    private Var? _moment;
    private Var? _axialForce;
    /// <summary>
    /// Both second-moment builders cache into this one field. A walker has a single section, so
    /// only one of them ever fills it.
    /// </summary>
    private StepExpr? _secondMoment;
    /// <summary>
    /// Cached on first use. Every later call returns that first step whatever net area or steel it
    /// is given.
    /// </summary>
    private StepExpr? _transformedArea;
    private StepExpr? _axialStress;
    private readonly List<Expr> _inputs = [];
    private IReadOnlyList<PointForce> _prestress = [];
    /// <summary>
    /// One leaf per rendered symbol, so a shared quantity appears once in the report.
    /// </summary>
    private readonly Dictionary<string, Var> _leaves = [];

    /// <summary>A walker over a section and its actions, with no steel families yet.</summary>
    private ElasticStressWalker(
        ZalroNo.Section.Analysis.ElasticSectionState section,
        UnitsNet.Force n,
        UnitsNet.Torque mx,
        UnitsNet.Torque my,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.SectionAxisLetters axes,
        ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits units,
        StressActions actions,
        bool listsTheActions) => (_section, _n, _mx, _my, _axes, _units, _actions, _listsTheActions, _families) = (section, n, mx, my, axes, units, actions, listsTheActions, System.Array.Empty<Family>());

    /// <summary>
    /// A walker over a cracked section with one layer of bars, taking the bars' modulus, the modular
    /// ratio and the neutral axis depth from the crack tree's leaves.
    /// </summary>
    private ElasticStressWalker(
        ElasticSectionState.Cracked section,
        UnitsNet.Force n,
        UnitsNet.Torque mx,
        UnitsNet.Torque my,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.SectionAxisLetters axes,
        ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits units,
        StressActions actions,
        CrackTreeLeaves leaves)
        : this(section, n, mx, my, axes, units, actions, listsTheActions: false)
    {
        // Single throws unless the cracked section has exactly one steel layer. OnTheCrackTree
        // checks HoldsOnlyBars before calling this constructor. The modulus and ratio come from
        // the crack tree and are not listed as inputs here.
        _families = [new Family(section.Steel.Single().Steel, leaves.SteelModulus, leaves.ModularRatio)];
        // Seeding the key for x makes NeutralAxisDepth return the crack tree's leaf rather than
        // build one from c.NeutralAxisDepth. Because the seed bypasses Input, x is not listed
        // among this walk's inputs.
        _leaves[SymbolDef.Natural("x").ToLaTeX(null)] = leaves.NeutralAxisDepth;
    }

    /// <summary>
    /// A walker over the crack tree's shared sections — the actions walked over a cracked section
    /// whose reinforcement is a layer of bars, or null where the section is not cracked or carries
    /// anything else.
    /// </summary>
    public static ElasticStressWalker? OnTheCrackTree(
        ElasticSectionState section,
        UnitsNet.Force n,
        UnitsNet.Torque mx,
        UnitsNet.Torque my,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.SectionAxisLetters axes,
        ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits units,
        StressActions actions,
        CrackTreeLeaves leaves) => section is ElasticSectionState.Cracked c && HoldsOnlyBars(c)
        ? new ElasticStressWalker(c, n, mx, my, axes, units, actions, leaves)
        : null;

    /// <summary>
    /// A walker that lists each steel layer's modulus as an input and derives each layer's modular
    /// ratio as that modulus over the concrete's.
    /// </summary>
    public ElasticStressWalker(
        ElasticSectionState section,
        UnitsNet.Force n,
        UnitsNet.Torque mx,
        UnitsNet.Torque my,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.SectionAxisLetters axes,
        ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits units,
        WalkedModulus concreteModulus,
        StressActions actions,
        bool listsTheActions)
        : this(section, n, mx, my, axes, units, actions, listsTheActions)
    {
        // Each layer's modulus is listed as an input in GPa, once per layer.
        List<(ElasticSteel Steel, Var Modulus)> moduli = [.. SteelOf(section).Select(steel =>
            (steel, Input(Expr.Var(Symbols(steel).E, steel.Modulus, UnitsNet.Units.PressureUnit.Gigapascal) with { Label = Labels(steel).E })))];
        // The concrete modulus is listed once and shared as the divisor of every ratio.
        Expr concrete = Input(concreteModulus.Concrete);
        // Bars use the caller's symbol and wording for the ratio; strands use α_p. For example,
        // 200 GPa over 33 GPa gives 6.06.
        _families = [.. moduli.Select(m => new Family(m.Steel, m.Modulus, m.Steel is ElasticSteel.Bars
            ? Expr.Step(concreteModulus.BarRatio, m.Modulus / concrete, concreteModulus.RatioDescription, UnitConversion.Dimensionless, 2)
            : Expr.Step(Symbols(m.Steel).Alpha, m.Modulus / concrete, "Modular ratio", UnitConversion.Dimensionless, 2)))];
    }

    /// <summary>The bonded strands' modular ratio; <see langword="null"/> where the section carries no strands.</summary>
    private Expr? StrandRatio =>
        _families.FirstOrDefault(f => f.Steel is ElasticSteel.BondedStrands)?.Ratio;

    /// <summary>The bonded strands' modulus; <see langword="null"/> where the section carries no strands.</summary>
    public Expr? StrandModulus =>
        _families.FirstOrDefault(f => f.Steel is ElasticSteel.BondedStrands)?.Modulus;

    /// <summary>Whether a section's reinforcement is a single layer of bars, with no tendons.</summary>
    public static bool HoldsOnlyBars(ElasticSectionState section) => section switch
    {
        ElasticSectionState.Cracked c => c is { Tendons.Count: 0, Steel: [{ Steel: ElasticSteel.Bars }] },
        ElasticSectionState.Uncracked u => u is { Tendons.Count: 0, Steel: [{ Steel: ElasticSteel.Bars }] },
        ElasticSectionState.UniformlyStressed u => u is { Tendons.Count: 0, Steel: [ElasticSteel.Bars] },
    };

    /// <summary>
    /// Walks a stress the solver named — <paramref name="walk"/> is kept where its expression
    /// evaluates to what was solved, within <see cref="AgreementRel"/> of the solved magnitude or
    /// <see cref="AgreementFloor_MPa"/>, whichever is larger; otherwise the disagreement is logged
    /// and <paramref name="solved"/> is stated.
    /// </summary>
    public static StressReading Agreed(StressReading.Walked walk, StressReading.Stated solved, string walkName, string material)
    {
        double walked = walk.Stress.Evaluate();
        double found = solved.Magnitude.Megapascals;

        // The tolerance is the larger of 1e-6 × |solved| and 1e-6 MPa. For a solved 12 MPa that is
        // 1.2e-5 MPa; for 0.1 MPa the floor of 1e-6 MPa governs. The walked value is compared
        // directly with megapascals, so the walked step must evaluate in MPa.
        if (Math.Abs(walked - found) <= Math.Max(AgreementRel * Math.Abs(found), AgreementFloor_MPa))
            return walk;

        Log.ForContext<ElasticStressWalker>().Warning(
            "{Walk}: the walked {Material} stress {Walked} MPa does not reproduce the solved {Solved} MPa; the walk is withheld and the solved stress is stated.",
            walkName, material, walked, found);
        // The walk is dropped whole: nothing from it is shown alongside the solved stress.
        return solved;
    }

    /// <summary>The walk's heading in the report's derivation table — what the section is.</summary>
    private string Heading =>
        _section switch
        {
            ElasticSectionState.Cracked => "Cracked section (Stadium II)",
            ElasticSectionState.Uncracked or ElasticSectionState.UniformlyStressed => "Uncracked section (Stadium I)",
        };

    /// <summary>
    /// Delivers the walk: the stress, the inputs the walker supplied, and — for a cracked section —
    /// the balance that fixes its neutral axis.
    /// </summary>
    public StressReading.Walked Finish(StepExpr stress) =>
        new(stress, Heading, _inputs, _section switch
        {
            ElasticSectionState.Cracked c => BalanceThatFixes(c),
            ElasticSectionState.Uncracked or ElasticSectionState.UniformlyStressed => [],
        });

    /// <summary>
    /// The balance's formulas: the first moments where a single layer of bars carries no axial force
    /// and no prestress, else the force balance about the recorded neutral axis moment.
    /// </summary>
    private IReadOnlyList<Expr> BalanceThatFixes(ElasticSectionState.Cracked c)
    {
        // _prestress and _neutralAxisMoment are only set once a cracked stress has been walked.
        // Finish must come after that walk, or the balance reads empty state.
        if (!CarriesAxialForce && _prestress.Count == 0 && HoldsOnlyBars(c))
            return FirstMomentsBalance(c);

        // With no cracked stress walked, no moment was recorded, and the cracked section gets no
        // balance at all.
        Expr? moment = _neutralAxisMoment;
        return moment is null ? [] : ForceBalance(c, moment);
    }

    /// <summary>The whole concrete's first moment about the neutral axis.</summary>
    private Expr ConcreteFirstMoment(ElasticSectionState.Cracked c) =>
        Own(SymbolDef.Natural("S_c"), () => Expr.Var("S_c", c.ConcreteFirstMomentAboutTheNeutralAxis.CubicMillimeters, _units.FirstMomentLabel) with
        {
            Label = "first moment of the concrete",
            Explanation = "The whole concrete on the compression side of the neutral axis, about that axis.",
        });

    /// <summary>
    /// The first moments about the cracked neutral axis of a section with one layer of tension bars:
    /// the compression side — the concrete, plus (α_e − 1)·A_s2·(x − d_2) where one layer of bars is
    /// in compression — against the tension bars' α_e·A_s1·(d_1 − x). Where the two do not balance,
    /// the balance is withheld and logged.
    /// </summary>
    private IReadOnlyList<Expr> FirstMomentsBalance(ElasticSectionState.Cracked c)
    {
        // The balance needs exactly one layer of bars in tension; anything else returns no
        // balance.
        if (c.SteelInTension is not [{ Steel: ElasticSteel.Bars } tension])
            return [];

        Expr depth = NeutralAxisDepth(c);
        Expr concrete = ConcreteFirstMoment(c);
        // Compression bars take (α_e − 1) because the concrete they displace is already inside
        // S_c. For example, α_e = 6.06, A_s2 = 402 mm² and x − d_2 = 100 − 40 = 60 mm add 5.06 ×
        // 402 × 60 ≈ 122,047 mm³.
        Expr compressed = c.SteelInCompression is [{ Steel: ElasticSteel.Bars } compression]
            ? Expr.Step("S_II,c",
                concrete + ((BarRatio - (Expr)1d) * AreaOf(SymbolDef.Natural("A_s2"), "compression reinforcement area", compression.Area,
                        "The bars on the compression side of the neutral axis.") *
                    (depth - Depth(SymbolDef.Natural("d_2"), "depth of the compression bars", compression.CentroidDepth,
                        "The depth of the compression bars' centroid."))),
                "First moment of the compression side", _units.FirstMoment) with
            {
                Annotation = SlsStressWalkCopy.CompressionBarsDisplaceConcrete(((ISymbolicExpr)BarRatio).ToSymbol()),
            }
            : concrete;
        // The tension bars' first moment is α_e·A_s1·(d_1 − x). For example, 6.06 × 1257 mm² ×
        // (450 − 100) mm ≈ 2,666,097 mm³.
        var tensioned = Expr.Step("S_II,t",
            BarRatio * AreaOf(SymbolDef.Natural("A_s1"), "tension reinforcement area", tension.Area,
                    "The bars on the tension side of the neutral axis.") *
                (Depth(SymbolDef.Natural("d_1"), "depth of the tension bars", tension.CentroidDepth,
                    "The depth of the tension bars' centroid.") - depth),
            "First moment of the tension bars", _units.FirstMoment) with
        {
            Annotation = SlsStressWalkCopy.FirstMomentsBalance(((ISymbolicExpr)compressed).ToSymbol()),
        };
        double consequent = compressed.Evaluate();
        double antecedent = tensioned.Evaluate();
        // The check is relative to the tension side only. Where that side's first moment is zero,
        // any nonzero difference withholds the balance.
        if (Math.Abs(consequent - antecedent) > 1e-06 * Math.Abs(antecedent))
        {
            Log.ForContext<ElasticStressWalker>().Warning(
                "The first moments about the cracked neutral axis do not balance ({Compressed} against {Tensioned} mm³); the balance is withheld.",
                consequent, antecedent);
            return [];
        }

        // Where the compression side is the concrete alone, its leaf is already among the inputs.
        return compressed is StepExpr ? [compressed, tensioned] : [tensioned];
    }

    /// <summary>Lists an action expression the report renders, and returns it for the caller to carry.</summary>
    public PointForce Lists(PointForce force)
    {
        // Each call appends, so listing the same force twice lists it twice.
        Input(force.Force);
        return force;
    }

    /// <summary>
    /// The stress derived at a concrete fibre — the formula that gave this number — and its unit.
    /// </summary>
    /// <remarks>
    /// Cracked: σ = M_NA·x/I_II. Uncracked with prestress: see <see cref="PrestressedUncracked"/>.
    /// Uncracked with an axial force: σ_M − σ_N. Uncracked otherwise: σ = M·z_I/I_I. Uniformly
    /// stressed: (ΣP_m,i − N_Ed)/A_I with prestress, else −N_Ed/A_I.
    /// </remarks>
    public (Expr Expression, UnitConversion Unit) ConcreteCompressionAtTheFibre(
        IReadOnlyList<PointForce> prestress) => _section switch
        {
            ElasticSectionState.Cracked c => (CrackedAtTheFibre(c, prestress), UnitConversion.KilonewtonMetrePerCubicMm_to_MPa),
            ElasticSectionState.Uncracked u when prestress.Count != 0 => PrestressedUncracked(u, prestress),
            ElasticSectionState.Uncracked u when CarriesAxialForce =>
                (UncrackedAtTheFibre(u) - StressFromTheAxialForce(u.NetConcreteArea, AreasOf(u.Steel)), UnitConversion.Megapascals),
            ElasticSectionState.Uncracked u =>
                (MomentAboutTheFibre(u.Frame) * CentroidDepth(u) / UncrackedSecondMoment(u), UnitConversion.KilonewtonMetrePerCubicMm_to_MPa),
            ElasticSectionState.UniformlyStressed u when prestress.Count != 0 =>
                (NetAxialCompression(prestress) / TransformedArea(u.NetConcreteArea, u.Steel), UnitConversion.KilonewtonPerSquareMm_to_MPa),
            ElasticSectionState.UniformlyStressed u =>
                (-(AxialForce() / TransformedArea(u.NetConcreteArea, u.Steel)), UnitConversion.KilonewtonPerSquareMm_to_MPa),
        };

    /// <summary>
    /// The stress derived at a bar — the concrete's formula at the bar's depth, scaled by the modular ratio.
    /// </summary>
    /// <remarks>
    /// Cracked: σ_s = α_e·M_NA·(d_s − x)/I_II. Uncracked with an axial force: α_e·(σ_N + σ_M,s).
    /// Uncracked otherwise: α_e·M·(d_s − z_I)/I_I. Uniformly stressed: α_e·N_Ed/A_I.
    /// </remarks>
    public (Expr Expression, UnitConversion Unit) BarStressAt(Point bar) => _section switch
    {
        ElasticSectionState.Cracked c => (CrackedAtTheBar(c, bar), UnitConversion.KilonewtonMetrePerCubicMm_to_MPa),
        ElasticSectionState.Uncracked u when CarriesAxialForce =>
            (BarRatio * (StressFromTheAxialForce(u.NetConcreteArea, AreasOf(u.Steel)) +
                UncrackedAtTheBar(u, bar)), UnitConversion.Megapascals),
        ElasticSectionState.Uncracked u =>
            (BarRatio * MomentAboutTheFibre(u.Frame) * (BarDepth(u.Frame, bar) - CentroidDepth(u)) / UncrackedSecondMoment(u), UnitConversion.KilonewtonMetrePerCubicMm_to_MPa),
        ElasticSectionState.UniformlyStressed u => (BarRatio * AxialForce() / TransformedArea(u.NetConcreteArea, u.Steel), UnitConversion.KilonewtonPerSquareMm_to_MPa),
    };

    /// <summary>The modular ratio of the section's single family of bars.</summary>
    private Expr BarRatio => _families.Single(f => f.Steel is ElasticSteel.Bars).Ratio;

    /// <summary>
    /// Cracked: M_NA·x/I_II.
    /// </summary>
    private Expr CrackedAtTheFibre(ElasticSectionState.Cracked c, IReadOnlyList<PointForce> prestress)
    {
        Expr neutralAxisDepth = NeutralAxisDepth(c);
        // Records M_NA with this prestress for the balance that Finish adds.
        return MomentAboutTheNeutralAxis(c, prestress) * neutralAxisDepth / CrackedSecondMoment(c);
    }

    /// <summary>
    /// Cracked: α_e·M_NA·(d_s − x)/I_II.
    /// </summary>
    private Expr CrackedAtTheBar(ElasticSectionState.Cracked c, Point bar)
    {
        Expr neutralAxisDepth = NeutralAxisDepth(c);
        Expr barDepth = BarDepth(c.Frame, bar);

        // No prestress is passed here, so M_NA for the bar is the non-prestressed moment. This
        // also resets the record BalanceThatFixes reads.
        return BarRatio * MomentAboutTheNeutralAxis(c, []) * (barDepth - neutralAxisDepth) / CrackedSecondMoment(c);
    }

    /// <summary>Uncracked: the flexural stress at the compression face, M·z_I/I_I.</summary>
    private StepExpr UncrackedAtTheFibre(ElasticSectionState.Uncracked u) => Expr.Step(
        "σ_M", MomentAboutTheFibre(u.Frame) * CentroidDepth(u) / UncrackedSecondMoment(u),
        "Stress from the moment at the compression face", UnitConversion.KilonewtonMetrePerCubicMm_to_MPa);

    /// <summary>
    /// Whether the walk reads a stress gradient at a fibre — every section but the uniformly stressed
    /// one, and the prestressed section where the prestress and the actions leave no gradient
    /// (<see cref="_readsNoGradient"/>).
    /// </summary>
    /// <remarks>
    /// Set once <see cref="ConcreteCompressionAtTheFibre"/> has read the section.
    /// </remarks>
    public bool ReadsAFibre => _section is not ElasticSectionState.UniformlyStressed && !_readsNoGradient;

    /// <summary>
    /// Uncracked with prestress: where every prestress force sits at the centroid and no moment is
    /// carried, the section holds no gradient and the concrete reads the uniform stress alone;
    /// otherwise the flexural stress of the eccentric forces and the moment plus the axial stress.
    /// </summary>
    private (Expr Expression, UnitConversion Unit) PrestressedUncracked(ElasticSectionState.Uncracked u, IReadOnlyList<PointForce> prestress)
    {
        // A force counts as eccentric unless its offset from the centroid shows as zero at the
        // display precision of lengths.
        var eccentric = prestress.Where(f => !LengthPrecision.ShowsAsZero(u.CentroidDepth - f.Depth)).ToList();
        // With no eccentric force and no moment there is no gradient. The flag set here turns
        // ReadsAFibre false, and the concrete reads the uniform stress alone.
        if (eccentric.Count == 0 && !CarriesMoment)
        {
            _readsNoGradient = true;
            return (NetAxialCompression(prestress) / TransformedArea(u.NetConcreteArea, AreasOf(u.Steel)), UnitConversion.KilonewtonPerSquareMm_to_MPa);
        }

        // The two steps each convert to MPa themselves, so their sum is already in megapascals.
        return (PrestressedAtTheFibre(u, eccentric) + StressFromThePrestress(u.NetConcreteArea, AreasOf(u.Steel), prestress), UnitConversion.Megapascals);
    }

    /// <summary>
    /// Uncracked with prestress: (M + Σ P_i·e_i)·z_I/I_I, the actions' moment included only where one
    /// is carried, and each eccentricity e_i = z_I − d_p,i its own step.
    /// </summary>
    /// <param name="eccentric">The prestress forces whose depth differs from the centroid's.</param>
    private StepExpr PrestressedAtTheFibre(ElasticSectionState.Uncracked u, IReadOnlyList<PointForce> eccentric)
    {
        Expr sectionDepth = CentroidDepth(u);

        // This path is reached only with an eccentric force or a carried moment, so the list
        // always gets a term.
        var moment = new List<Expr>(eccentric.Count + 1);
        if (CarriesMoment)
            moment.Add(MomentAboutTheFibre(u.Frame));

        // The eccentricity is z_I − d_p,i, in metres to three places. For example, z_I = 300 mm
        // and d_p = 450 mm give −0.150 m, which with P = 1000 kN contributes −150 kNm.
        foreach (PointForce f in eccentric)
            moment.Add(f.Force * Expr.Step(
                SymbolDef.Natural("e_p").Indexed(f.Index), sectionDepth - PrestressDepth(f), "Eccentricity of the prestress", UnitConversion.Millimetres_to_Metres, 3));

        Expr flexural = Expr.Step("M_I", Sum(moment), "Moment about the centroid", _units.MomentKnm);

        return Expr.Step("σ_M", flexural * sectionDepth / UncrackedSecondMoment(u),
            "Stress from the moment at the compression face", UnitConversion.KilonewtonMetrePerCubicMm_to_MPa);
    }

    /// <summary>
    /// σ_cp = (Σ P_m,i − N_Ed)/A_I: the prestress, less the axial force where one is carried, over
    /// the transformed area.
    /// </summary>
    private StepExpr StressFromThePrestress(UnitsNet.Area netConcrete, IReadOnlyList<ElasticSteel> steel, IReadOnlyList<PointForce> prestress) =>
        Expr.Step("σ_cp", NetAxialCompression(prestress) / TransformedArea(netConcrete, steel),
            CarriesAxialForce ? "Stress from the prestress and the axial force" : "Stress from the prestress",
            UnitConversion.KilonewtonPerSquareMm_to_MPa);

    /// <summary>Σ P_m,i, minus the axial force where one is carried.</summary>
    private Expr NetAxialCompression(IReadOnlyList<PointForce> prestress)
    {
        var forces = new List<Expr>();
        forces.AddRange(prestress.Select(static p => p.Force));
        // This is reached only from branches where the prestress list is non-empty, so Sum has at
        // least one force.
        Expr total = Sum(forces);
        return CarriesAxialForce ? total - AxialForce() : total;
    }

    /// <summary>Uncracked: the flexural stress at a bar, M·(d_s − z_I)/I_I, scaled by α_e by the caller.</summary>
    private StepExpr UncrackedAtTheBar(ElasticSectionState.Uncracked u, Point bar) => Expr.Step(
        "σ_M,s", MomentAboutTheFibre(u.Frame) * (BarDepth(u.Frame, bar) - CentroidDepth(u)) / UncrackedSecondMoment(u),
        "Stress from the moment at the bar", UnitConversion.KilonewtonMetrePerCubicMm_to_MPa);

    /// <summary>x — the cracked neutral axis depth, found numerically by the solver (not a closed-form expression).</summary>
    private Expr NeutralAxisDepth(ElasticSectionState.Cracked c) => Depth(
        SymbolDef.Natural("x"), "neutral axis depth", c.NeutralAxisDepth,
        "Found numerically: the depth at which the stresses balance the applied actions with no concrete in tension.");

    /// <summary>
    /// M_NA — the moment about the neutral axis, recorded with the prestress it was taken with for
    /// the balance <see cref="Finish"/> adds.
    /// </summary>
    private Expr MomentAboutTheNeutralAxis(ElasticSectionState.Cracked c, IReadOnlyList<PointForce> prestress)
    {
        // Each call overwrites the recorded prestress and moment, so the last cracked stress
        // walked decides what BalanceThatFixes sees. CrackedAtTheBar passes no prestress, so
        // walking a bar after the fibre clears the fibre's prestress from the record.
        _prestress = prestress;
        return _neutralAxisMoment = MomentAboutTheNeutralAxisOf(c, prestress);
    }

    /// <summary>
    /// The moment about the neutral axis: the actions' moment alone where neither an axial force nor
    /// prestress is present; otherwise the actions' moment where one is carried (always with no
    /// prestress), plus N_Ed·(z_N − x) and each P_m,i·(x − d_p,i).
    /// </summary>
    private Expr MomentAboutTheNeutralAxisOf(ElasticSectionState.Cracked c, IReadOnlyList<PointForce> prestress)
    {
        var terms = new List<Expr>(prestress.Count + 2);
        // With prestress, the actions' moment enters only where one is carried, since the
        // prestress terms can stand alone.
        if (prestress.Count == 0 || CarriesMoment)
            terms.Add(MomentAboutTheFibre(c.Frame));

        // When there is no prestress the actions' moment was always added, so terms[0] exists
        // here.
        if (prestress.Count == 0 && !CarriesAxialForce)
            return terms[0];

        if (CarriesAxialForce)
        {
            // The lever arm is z_N − x, converted from mm to m. For example, 250 − 100 = 150 mm
            // gives 0.150 m, and an N_Ed of 200 kN then adds 30 kNm. The depth reuses the z_I key,
            // so any other z_I depth in this walk gets this same leaf.
            Expr axialArm = Expr.Step(
                "e_N", Depth(SymbolDef.Natural("z_I"), "depth of the axial force", c.DepthOfTheAxialForce,
                    SlsStressWalkCopy.DepthOfTheAxialForce(_actions)) - NeutralAxisDepth(c),
                "Lever arm of the axial force", UnitConversion.Millimetres_to_Metres, 3);
            terms.Add(AxialForce() * axialArm);
        }

        foreach (PointForce f in prestress)
        {
            // The lever arm is x − d_p,i. For example, 100 − 450 mm gives −0.350 m, and a P of
            // 1000 kN then adds −350 kNm.
            terms.Add(f.Force * Expr.Step(
                SymbolDef.Natural("e_p").Indexed(f.Index), NeutralAxisDepth(c) - PrestressDepth(f), "Lever arm of the prestress about the neutral axis", UnitConversion.Millimetres_to_Metres, 3));
        }

        return Expr.Step("M_NA", Sum(terms), "Moment about the neutral axis", _units.MomentKnm);
    }

    /// <summary>
    /// Aggregate has no seed, so an empty list throws. Every caller must pass at least one term.
    /// </summary>
    private static Expr Sum(IReadOnlyList<Expr> terms) => terms.Aggregate((sum, term) => sum + term);

    /// <summary>
    /// Actions are listed as inputs only when this walk was built to list them.
    /// </summary>
    private ZalroNo.Section.DomainObjects.Expressions.Var Listed(ZalroNo.Section.DomainObjects.Expressions.Var action) =>
        _listsTheActions ? Input(action) : action;

    /// <summary>
    /// I_II — the concrete's second moment about the neutral axis plus each steel layer's second
    /// moment scaled by its modular ratio.
    /// </summary>
    private Expr CrackedSecondMoment(ElasticSectionState.Cracked c) => _secondMoment ??= Expr.Step(
        "I_II", Transformed(
            SecondMoment(SymbolDef.Natural("I_c"), "second moment of the concrete", c.ConcreteSecondMomentAboutTheNeutralAxis,
                SlsStressWalkCopy.ConcreteInCompression(HolesIn(c.Steel.Select(static s => s.Steel)))),
            c.Steel,
            static steel => steel is ElasticSteel.Bars
                ? "Every bar's $A_{s} (d - x)^2$ plus its own second moment."
                : "Every bonded strand's $A_{p} (d_{p} - x)^2$ plus its own second moment."),
        "Second moment of area", _units.SecondMoment);

    /// <summary>
    /// I_I — the concrete's second moment about the centroid plus each steel layer's second moment
    /// scaled by its modular ratio.
    /// </summary>
    private Expr UncrackedSecondMoment(ElasticSectionState.Uncracked u) => _secondMoment ??= Expr.Step(
        "I_I", Transformed(
            SecondMoment(SymbolDef.Natural("I_c"), "second moment of the concrete", u.ConcreteSecondMomentAboutTheCentroid,
                SlsStressWalkCopy.WholeConcrete(HolesIn(u.Steel.Select(static s => s.Steel)))),
            u.Steel,
            static steel => steel is ElasticSteel.Bars
                ? "Every bar's $A_{s} (d - z_{I})^2$ plus its own second moment."
                : "Every bonded strand's $A_{p} (d_{p} - z_{I})^2$ plus its own second moment."),
        "Second moment of area", _units.SecondMoment);

    /// <summary>
    /// The concrete's second moment plus each steel layer's second moment about the line, scaled by
    /// its modular ratio.
    /// </summary>
    private Expr Transformed(Expr concrete, IReadOnlyList<SteelAboutTheLine> steel, Func<ElasticSteel, string> annotation) =>
        steel.Aggregate(concrete, (sum, s) => sum + RatioOf(s.Steel) *
            SecondMoment(Symbols(s.Steel).IS, Labels(s.Steel).IS, s.SecondMoment, annotation(s.Steel)));

    /// <summary>σ_N = N_Ed/A_I, the stress from the axial force over the transformed area.</summary>
    private Expr StressFromTheAxialForce(UnitsNet.Area netConcrete, IReadOnlyList<ElasticSteel> steel) => _axialStress ??= Expr.Step(
        "σ_N", AxialForce() / TransformedArea(netConcrete, steel), "Stress from the axial force", UnitConversion.KilonewtonPerSquareMm_to_MPa);

    /// <summary>A_I = A_c + Σ α_i·A_i, shared by the steps that divide by it.</summary>
    private Expr TransformedArea(UnitsNet.Area netConcrete, IReadOnlyList<ElasticSteel> steel) => _transformedArea ??= Expr.Step(
        "A_I", steel.Aggregate(AreaOf(SymbolDef.Natural("A_c"), "net concrete area", netConcrete, SlsStressWalkCopy.NetConcreteArea(HolesIn(steel))),
            (sum, s) => sum + RatioOf(s) * AreaOf(Symbols(s).A, Labels(s).A, s.Area, null)),
        "Area", _units.Area);

    /// <summary>
    /// Single throws unless exactly one family's steel compares equal to the layer asked for.
    /// </summary>
    private Expr RatioOf(ElasticSteel steel) => _families.Single(f => f.Steel == steel).Ratio;

    /// <summary>z_I — the depth of the section's centroid.</summary>
    private Expr CentroidDepth(ElasticSectionState.Uncracked u) => Depth(
        SymbolDef.Natural("z_I"), "depth of the centroid", u.CentroidDepth,
        "The depth of the centroid.");

    /// <summary>
    /// d_s,max — the depth of the most tensile bar, measured from the compression face square to the
    /// neutral axis.
    /// </summary>
    private Expr BarDepth(CompressionFrame frame, Point bar) => Own(
        SymbolDef.Natural("d_s,max"), () => Expr.Var("d_s,max", frame.DepthOf(bar), UnitsNet.Units.LengthUnit.Millimeter) with
        {
            Label = "depth of the most tensile bar",
            Annotation = "Measured from the compression face, square to the neutral axis.",
        });

    /// <summary>d_p,i — the depth of a prestress force.</summary>
    private Expr PrestressDepth(PointForce force) => Depth(
        SymbolDef.Natural("d_p").Indexed(force.Index), "tendon depth", force.Depth, "The depth of the strands' centroid.");

    /// <summary>
    /// A depth of the section, owned by the walk — a symbol with its own measured leaf, shared by
    /// every expression taking it.
    /// </summary>
    private Expr Depth(SymbolDef symbol, string label, UnitsNet.Length depth, string explanation) => Own(
        symbol, () => Expr.Var(symbol, depth, UnitsNet.Units.LengthUnit.Millimeter) with
        {
            Label = label,
            Explanation = explanation,
        });

    /// <summary>
    /// A second moment of the section, owned per symbol by the walk — a symbol with its own measured
    /// leaf, shared by every expression taking it, annotated with the quantity it is taken from.
    /// </summary>
    private Expr SecondMoment(SymbolDef symbol, string label, UnitsNet.AreaMomentOfInertia value, string annotation) => Own(
        symbol, () => Expr.Var(symbol, value.MillimetersToTheFourth, _units.SecondMomentLabel) with
        {
            Label = label,
            Annotation = annotation,
        });

    /// <summary>An area of the section, owned by the walk — a symbol with its own measured leaf, shared by every expression taking it.</summary>
    private Expr AreaOf(SymbolDef symbol, string label, UnitsNet.Area value, string? explanation) => Own(
        symbol, () => Expr.Var(symbol, value.SquareMillimeters, _units.AreaLabel) with
        {
            Label = label,
            Explanation = explanation,
        });

    /// <summary>
    /// The walk's own leaf for a symbol, created and listed as an input on first reference and
    /// returned as that symbol's single leaf thereafter.
    /// </summary>
    private Var Own(SymbolDef symbol, Func<Var> create)
    {
        // Leaves are keyed by the rendered LaTeX, so two symbols that render alike share one leaf.
        // The first caller's value wins, and any later value passed for that symbol is ignored.
        string name = symbol.ToLaTeX(null);
        if (_leaves.TryGetValue(name, out Var? existing))
            return existing;

        return _leaves[name] = Input(create());
    }

    private T Input<T>(T leaf) where T : Expr
    {
        // Input does not de-duplicate. Only leaves created through Own are listed once per symbol.
        _inputs.Add(leaf);
        return leaf;
    }

    private static IReadOnlyList<ElasticSteel> SteelOf(ElasticSectionState section) => section switch
    {
        ElasticSectionState.Cracked c => [.. c.Steel.Select(static s => s.Steel)],
        ElasticSectionState.Uncracked u => [.. u.Steel.Select(static s => s.Steel)],
        ElasticSectionState.UniformlyStressed u => u.Steel,
    };

    /// <summary>The steel of each layer measured about a line.</summary>
    private static IReadOnlyList<ElasticSteel> AreasOf(IReadOnlyList<SteelAboutTheLine> steel) => [.. steel.Select(static s => s.Steel)];

    /// <summary>
    /// The holes the steel takes out of the concrete: bars, bonded strands, and the ducts of any
    /// unbonded tendons on the section.
    /// </summary>
    private string HolesIn(IEnumerable<ElasticSteel> steel)
    {
        List<ElasticSteel> layers = [.. steel];
        IReadOnlyList<TendonOnTheSection> tendons = _section switch
        {
            ElasticSectionState.Cracked c => c.Tendons,
            ElasticSectionState.Uncracked u => u.Tendons,
            ElasticSectionState.UniformlyStressed u => u.Tendons,
        };

        // Each kind of hole is named at most once, in the order bar, strand, duct.
        return SlsStressWalkCopy.Holes([
            .. (layers.Any(static s => s is ElasticSteel.Bars) ? ["bar"] : Array.Empty<string>()),
            .. (layers.Any(static s => s is ElasticSteel.BondedStrands) ? ["strand"] : Array.Empty<string>()),
            .. (tendons.Any(static t => t is TendonOnTheSection.Unbonded) ? ["duct"] : Array.Empty<string>()),
        ]);
    }

    /// <summary>The symbols of a steel layer's modulus, modular ratio, second moment and area.</summary>
    private static (SymbolDef E, SymbolDef Alpha, SymbolDef IS, SymbolDef A) Symbols(ElasticSteel steel) => steel switch
    {
        ElasticSteel.Bars => (SymbolDef.Natural("E_s"), SymbolDef.Natural("α_e"), SymbolDef.Natural("I_s"), SymbolDef.Natural("A_s")),
        ElasticSteel.BondedStrands => (SymbolDef.Natural("E_p"), SymbolDef.Natural("α_p"), SymbolDef.Natural("I_p"), SymbolDef.Natural("A_p")),
    };

    /// <summary>The labels of a steel layer's part in the transformed sections.</summary>
    private static (string E, string IS, string A) Labels(ElasticSteel steel) => steel switch
    {
        ElasticSteel.Bars => ("steel elastic modulus", "second moment of the bars", "reinforcement area"),
        ElasticSteel.BondedStrands => ("tendon elastic modulus", "second moment of the strands", "tendon area"),
    };

    /// <summary>
    /// One steel layer with the walk's modulus and modular ratio for it.
    /// </summary>
    private sealed record Family(ElasticSteel Steel, Expr Modulus, Expr Ratio);
}
