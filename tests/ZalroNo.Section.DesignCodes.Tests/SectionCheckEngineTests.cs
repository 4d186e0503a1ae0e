using System.Collections.Immutable;
using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using static System.Math;

namespace ZalroNo.Section.DesignCodes.Tests;

/// <summary>
/// One row of the engine's catalogue per test, run through SectionCheckEngine.RunSection as ZalroNo.Section.Core's design-check service
/// runs it, against hand calculations on the fixtures' beam (300 × 500, C30/37, 3 Ø20, d = 450 mm) and plank.
/// </summary>
public class SectionCheckEngineTests
{
    // The beam's hand-calculation inputs (EN 1992-1-1, general annex: γc = 1.5, γs = 1.15, αcc = 1.0, CRd,c = 0.18/γc).
    private const double b = 300, h = 500, d = 450, fck = 30, fcd = 20, fyk = 500, fyd = fyk / 1.15, Es = 200_000, Ec = 33_000;
    private static readonly double As = 3 * 314.16;

    [Fact]
    public void Uls_bending_reads_the_rectangular_block_capacity()
    {
        var row = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 120)]).Row(DesignCheckType.UlsBending);

        // 0.8·x·b·fcd = As·fyd → x = 85.4 mm; M_Rd = As·fyd·(d − 0.4·x) = 170.4 kNm.
        double x = As * fyd / (0.8 * b * fcd), mRd = As * fyd * (d - 0.4 * x) / 1e6;
        Assert.Equal(DesignCheckStatus.Pass, row.Status);
        Assert.Equal(120 / mRd, row.Ratio(), 1e-3);
    }

    [Fact]
    public void The_codes_alpha1_is_the_block_strength_factor_and_beta1_its_depth_factor()
    {
        var code = Eurocode2DesignCode.CreateGeneral();

        // §3.1.7(3), fck = 60 MPa: η = 1 − (60 − 50)/200 = 0.95, λ = 0.8 − (60 − 50)/400 = 0.775.
        Assert.Equal(0.95, code.GetAlpha1(60), 1e-9);
        Assert.Equal(0.775, code.GetBeta1(60), 1e-9);
    }

    [Fact]
    public void Uls_bending_under_a_moment_the_design_reads_as_none_has_nothing_to_check()
    {
        // 0.5 N·m is demand to the row's gate (above 10⁻⁶ kNm) but below the 1 N·m the bending design counts as a moment.
        var row = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 0.0005)]).Row(DesignCheckType.UlsBending);

        Assert.Equal(DesignCheckStatus.NotApplicable, row.Status);
    }

    [Fact]
    public void Member_bearing_length_follows_eq_10_5_in_millimetres()
    {
        var uls = new Case("ULS", LimitState.ULS, Vy_kN: 100);
        var support = new BearingSupport.Stated(new SupportMaterial.Concrete(ConcreteGrade.CodeDerived("C30/37", 30),
            new ConcreteReinforcement.Reinforced(), new ConcreteCasting.Precast()), new Bedding.Dry());
        var row = SectionCheckEngine.MemberBearingLength(Beam.Input([uls]), new RichResultsBuilder(), support, "left",
            ImmutableDictionary<Guid, Force>.Empty.Add(uls.Id, Force.FromKilonewtons(100)),
            new BearingGeometry(Length.FromMillimeters(1200), Length.FromMeters(8), Length.FromMeters(8), Expr.Var("a_prov", 100, "mm")),
            CancellationToken.None);

        // Dry: f_Rd = 0.4·f_cd = 8 MPa, b_1 = min(b, 600) = 600 mm, a_1,Rd = 100 kN/(600·8) = 20.8 mm; σ/f_cd at 30 mm = 0.28
        // (Table 10.2, 0.15 to 0.4): a_1 = 30 mm, a_2 = 10 mm (reinforced C30 support), a_3 = 5 mm; Table 10.5 precast:
        // Δa_2 = max(l/1200, 10) = 10 mm, Δa_3 = l_n/2500 = 3.2 mm: a = 30 + 10 + 5 + √(10² + 3.2²) = 55.5 mm against 100 mm.
        Assert.Equal((45 + Sqrt(10 * 10 + 3.2 * 3.2)) / 100, row.Ratio(), 1e-3);
    }

    [Fact]
    public void Uls_shear_without_links_is_the_concrete_resistance()
    {
        var row = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 50, Vy_kN: 60)]).Row(DesignCheckType.UlsShear);

        // Eq. (6.2a): k = 1 + √(200/d) = 1.667, ρl = As/(b·d) = 0.00698, V_Rd,c = 0.12·k·(100·ρl·fck)^⅓·b·d = 74.4 kN
        // (above v_min·b·d = 0.035·k^1.5·√fck·b·d = 55.7 kN).
        double k = 1 + Sqrt(200 / d), rho = As / (b * d), vRdc = 0.18 / 1.5 * k * Cbrt(100 * rho * fck) * b * d / 1e3;
        Assert.Equal(60 / vRdc, row.Ratio(), 1e-3);
    }

    [Fact]
    public void Uls_shear_with_links_is_the_link_resistance()
    {
        var row = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 50, Vy_kN: 200)],
            f => f with { StirrupsY = new(() => Beam.Links(200)) }).Row(DesignCheckType.UlsShear);

        // Eq. (6.8), cot θ = 2.5: V_Rd,s = (A_sw/s)·z·f_ywd·cot θ = (100.5/200)·0.9·450·434.8·2.5 = 221.3 kN,
        // below V_Rd,max = b·z·ν1·fcd/(cot θ + tan θ) = 300·405·0.528·20/2.9 = 442.4 kN.
        double aSw = 2 * PI * 8 * 8 / 4, vRds = aSw / 200 * 0.9 * d * fyd * 2.5 / 1e3;
        Assert.Equal(200 / vRds, row.Ratio(), 1e-3);
    }

    [Fact]
    public void Torsion_reads_the_thin_walled_section()
    {
        // A section run takes the torsion rows only for a member beyond one-way actions (RunSection), so the solid
        // 300 × 500 section is run under the hollow-core member type.
        var uls = new Case("ULS", LimitState.ULS, Mx_kNm: 50, Vy_kN: 30, T_kNm: 10);
        var rows = Beam.Run([uls], f => f with { MemberType = MemberType.HollowCoreSlab });

        // §6.3.2: t_ef = max(A/u, 2·a_l) = max(150000/1600, 2·50) = 100 mm, the bars' centres 50 mm from the faces;
        // A_k = (b − t_ef)(h − t_ef) = 80 000 mm², ν = 0.6(1 − fck/250) = 0.528, cot θ = 2.5: T_Rd,max = 2·ν·fcd·A_k·t_ef·sin θ cos θ = 58.3 kNm.
        double tef = Max(b * h / (2 * (b + h)), 2 * 50), ak = (b - tef) * (h - tef), nu = 0.6 * (1 - fck / 250);
        double tRdMax = 2 * nu * fcd * ak * tef * (2.5 / (1 + 2.5 * 2.5)) / 1e6;
        Assert.Equal(10 / tRdMax, rows.Row(DesignCheckType.UlsTorsion).Ratio(), 1e-3);
        // Along a member a beam takes the torsion row, and its case keeps the same torque.
        var alongTheBeam = SectionCheckEngine.RunRowsTheLinksResist(Beam.Input([uls]), new RichResultsBuilder(), CancellationToken.None);
        Assert.Equal(10 / tRdMax, alongTheBeam.Row(DesignCheckType.UlsTorsion).Ratio(), 1e-3);

        // Eq. (6.31): T_Ed/T_Rd,c + V_Ed/V_Rd,c with T_Rd,c = fctd·2·A_k·t_ef, fctd = fctk,0.05/γc = 2.0/1.5 = 1.333 MPa.
        double tRdc = 2.0 / 1.5 * 2 * ak * tef / 1e6;
        double vRdc = 0.18 / 1.5 * (1 + Sqrt(200 / d)) * Cbrt(100 * As / (b * d) * fck) * b * d / 1e3;
        Assert.Equal(10 / tRdc + 30 / vRdc, rows.Row(DesignCheckType.UlsShearTorsionInteraction).Ratio(), 1e-3);
    }

    [Fact]
    public void Sls_stress_limits_read_the_cracked_section()
    {
        var rows = Beam.Run([new Case("Characteristic", LimitState.SLS_Characteristic, Mx_kNm: 80)]);

        // Cracked transformed section, n = Es/Ec = 6.06: b·x²/2 = n·As·(d − x) → x = 113.2 mm,
        // I_cr = b·x³/3 + n·As·(d − x)², σc = M·x/I_cr = 11.42 MPa, σs = n·M·(d − x)/I_cr = 205.9 MPa.
        double n = Es / Ec, x = (-n * As + Sqrt(n * As * n * As + 2 * b * n * As * d)) / b;
        double icr = b * x * x * x / 3 + n * As * (d - x) * (d - x), m = 80e6;
        // §7.2: σc ≤ k1·fck = 18 MPa, σs ≤ k3·fyk = 400 MPa.
        Assert.Equal(m * x / icr / (0.6 * fck), rows.Row(DesignCheckType.SlsConcreteStress).Ratio(), 1e-3);
        Assert.Equal(n * m * (d - x) / icr / (0.8 * fyk), rows.Row(DesignCheckType.SlsSteelStress).Ratio(), 1e-3);
    }

    [Fact]
    public void Crack_width_follows_section_7_3_4()
    {
        var row = Beam.Run([new Case("Quasi-permanent", LimitState.SLS_QuasiPermanent, Mx_kNm: 80)]).Row(DesignCheckType.SlsCrackWidth);

        double n = Es / Ec, x = (-n * As + Sqrt(n * As * n * As + 2 * b * n * As * d)) / b;
        double sigmaS = n * 80e6 * (d - x) / (b * x * x * x / 3 + n * As * (d - x) * (d - x));
        // h_c,ef = min(2.5(h − d), (h − x)/3, h/2) = 125 mm, ρp,eff = As/(b·h_c,ef) = 0.0251;
        // s_r,max = 3.4c + 0.425·k1·k2·φ/ρ = 3.4·40 + 0.425·0.8·0.5·20/0.0251 = 271.3 mm;
        // εsm − εcm = [σs − kt·fct,eff/ρ·(1 + αe·ρ)]/Es ≥ 0.6σs/Es, kt = 0.4, fct,eff = fctm = 0.3·fck^⅔ = 2.90 MPa.
        double hcef = Min(Min(2.5 * (h - d), (h - x) / 3), h / 2), rho = As / (b * hcef), fctm = 0.3 * Pow(fck, 2.0 / 3);
        double sr = 3.4 * 40 + 0.425 * 0.8 * 0.5 * 20 / rho;
        double strain = Max((sigmaS - 0.4 * fctm / rho * (1 + n * rho)) / Es, 0.6 * sigmaS / Es);
        // w_k = 0.207 mm against w_max = 0.4 mm (Table 7.1N, XC1, quasi-permanent).
        Assert.Equal(sr * strain / 0.4, row.Ratio(), 1e-3);
    }

    [Fact]
    public void Bonded_tendons_count_in_rho_p_eff_at_xi1_squared_times_their_area()
    {
        // Eq. 7.5: ξ = 0.49 with φ = φ_p = 16 mm gives ξ₁ = 0.7; Eq. 7.10 adds ξ₁²·A_p' = 0.49·100 mm² to A_s = 500 mm².
        var tendons = new BondedTendonCredit(Area.FromSquareMillimeters(100),
            Expr.Step("φ_p,eq", (Expr)16.0, "equivalent tendon diameter", UnitConversion.Millimeters), 0.49);
        var numerator = CrackSpacingExprs.BarsAndCreditedTendons(Expr.Var("A_s", 500, "mm²"), Expr.Var("φ", 16, "mm"),
            tendons, new CrackControlSteelScope.EffectiveTensionBand(), "EC2 Eq. 7.5");

        Assert.Equal(500 + 0.49 * 100, numerator.Evaluate(), 1e-9);
    }

    [Fact]
    public void Minimum_reinforcement_and_bar_spacing()
    {
        var rows = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 120)]);

        // Eq. (9.1N): A_s,min = max(0.26·fctm/fyk, 0.0013)·b·d = 203.3 mm² against A_s = 942.5 mm².
        double fctm = 0.3 * Pow(fck, 2.0 / 3), asMin = Max(0.26 * fctm / fyk, 0.0013) * b * d;
        Assert.Equal(asMin / As, rows.Row(DesignCheckType.DetailingReinforcement).Ratio(), 1e-3);

        // §8.2(2): clear spacing ≥ max(k1·φ = 20, dg + k2 = 16 + 5, 20) = 21 mm; the bars sit at 50/150/250 mm, 80 mm clear.
        Assert.Equal(21.0 / (100 - 20), rows.Row(DesignCheckType.DetailingBarSpacing).Ratio(), 1e-3);
    }

    [Fact]
    public void Eccentric_tension_minimum_takes_the_mean_stress_over_the_gross_section()
    {
        // 100 kN tension with bending on the beam, the lower half in tension: A_ct = 75 000 mm², A_c = b·h = 150 000 mm².
        double fctm = 0.3 * Pow(fck, 2.0 / 3), act = b * h / 2;
        var arm = EC2DetailingChecker.BuildEccentricTensionMinReinforcement(act, b * h, fyk, fctm, new Const(1.0), h, 100e3,
            Expr.Step("A_s", (Expr)As, "provided", UnitConversion.SquareMillimeters), PerMetreUnits.Total);

        // Eq. 7.4: σ_c = N_Ed/A_c = −0.667 MPa; Eq. 7.2: k_c = 0.4·(1 − σ_c/(k_1·(h/h*)·f_ct,eff)), k_1 = 2/3, h/h* = 1;
        // Eq. 7.1: A_s,min = k_c·k·f_ct,eff·A_ct/σ_s = 234 mm².
        double kc = Min(0.4 * (1 + 100e3 / (b * h) / (2.0 / 3 * fctm)), 1);
        Assert.Equal(kc * fctm * act / fyk / As, arm.UtilizationRatio, 1e-6);
    }

    [Fact]
    public void Hollow_core_web_shear_follows_en_1168()
    {
        var row = HollowCore.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 20, Vy_kN: 40)]).Row(DesignCheckType.HollowCoreWebShear);

        // EN 1168 Eq. (4.21), unprestressed (σcp = 0): V_Rd,c = φ·(I·b_w/S)·fctd, φ = 0.8, fctd = fctk,0.05/γc = 2.7/1.5.
        // I is the outline's: 1200·200³/12 − 6·150·120³/12 = 670.4e6 mm⁴; b_w = 50 + 5·40 + 50 = 300 mm;
        // S is the concrete above the transformed centroid (bars at n = 200/36): y = 98.14 mm,
        // S = 1200·40·(180 − y) + 300·(160 − y)²/2 = 4.503e6 mm³ → V_Rd,c = 64.3 kN.
        double n = 200.0 / 36, bars = 7 * 113.1, concrete = 1200 * 200 - 6 * 150 * 120 - bars;
        double y = ((concrete + bars) * 100 - bars * 30 + n * bars * 30) / (concrete + n * bars);
        double i = 1200 * Pow(200, 3) / 12 - 6 * 150 * Pow(120, 3) / 12, s = 1200 * 40 * (180 - y) + 300 * Pow(160 - y, 2) / 2;
        double vRdc = 0.8 * i * 300 / s * (2.7 / 1.5) / 1e3;
        Assert.Equal(DesignCheckStatus.Pass, row.Status);
        Assert.Equal(40 / vRdc, row.Ratio(), 1e-3);
    }

    [Fact]
    public void Hollow_core_general_web_shear_ranks_only_the_combinations_uncracked_in_bending()
    {
        // The general method tests each combination at its own moment: 50 kNm cracks the unit (f_ctd·I/(h/2) = 1.8·6.7e6 mm³
        // ≈ 12 kNm), 5 kNm does not, so the row ranks the 5 kNm combination alone and leaves the other to the Shear row.
        static ProjectFacts General(ProjectFacts f) => f with { HollowCoreWebShearMethod = HollowCoreWebShearMethod.En1168General };
        var uncracked = new Case("ULS 1", LimitState.ULS, Mx_kNm: 5, Vy_kN: 40);
        var both = HollowCore.Run([uncracked, new Case("ULS 2", LimitState.ULS, Mx_kNm: 50, Vy_kN: 60)], General);

        Assert.Equal(HollowCore.Run([uncracked], General).Row(DesignCheckType.HollowCoreWebShear).Ratio(),
            both.Row(DesignCheckType.HollowCoreWebShear).Ratio(), 1e-9);
    }

    [Fact]
    public void A_check_without_its_combination_answers_missing_input()
    {
        // Only a ULS case: the characteristic concrete-stress row has no SLS characteristic combination to read.
        var row = Beam.Run([new Case("ULS", LimitState.ULS, Mx_kNm: 120)]).Row(DesignCheckType.SlsConcreteStress);

        Assert.Equal(MissingInputGap.SlsCharacteristicCombination, row.MissingInput);
        Assert.Equal(NotRunKind.WaitingOnPageInput, row.NotRun);
        Assert.Equal(DesignCheckStatus.NotApplicable, row.Status);
    }

    [Fact]
    public void En1990_6_10a_and_6_10b_of_one_permanent_and_two_variable_actions()
    {
        CombinationLoad g = new(Guid.NewGuid(), new LoadAction.Permanent()),
            q1 = new(Guid.NewGuid(), new LoadAction.Custom(0.7, 0.5, 0.3)),
            q2 = new(Guid.NewGuid(), new LoadAction.Custom(0.6, 0.2, 0.0));
        var outcomes = new EN1990CombinationGenerator([g, q1, q2], NationalAnnex.General(), 1.0)
            .OutcomesFor(new HashSet<CombinationEquationKey> { CombinationEquationKey.Uls610a, CombinationEquationKey.Uls610b })
            .ToDictionary(o => o.Key, o => o.Outcome.Enumerated);

        static Dictionary<Guid, (double Sup, double Inf)> Factors(CombinationOfActions c) =>
            c.FactorsInTermOrder.ToDictionary(f => f.LoadId, f => (f.Pair.Superior, f.Pair.Inferior));

        // 6.10a: 1.35·G (1.0 favourable) + 1.5·0.7·Q1 + 1.5·0.6·Q2, no leading action.
        var a = Assert.Single(outcomes[CombinationEquationKey.Uls610a]);
        Assert.Null(a.LeadingVariableLoadId);
        AssertFactors(new() { [g.Id] = (1.35, 1.0), [q1.Id] = (1.05, 0), [q2.Id] = (0.9, 0) }, Factors(a));

        // 6.10b, one per leading action: ξ·1.35·G = 0.85·1.35 = 1.1475 + 1.5·Q_lead + 1.5·ψ0·Q_other.
        var bs = outcomes[CombinationEquationKey.Uls610b];
        Assert.Equal(2, bs.Count);
        AssertFactors(new() { [g.Id] = (1.1475, 1.0), [q1.Id] = (1.5, 0), [q2.Id] = (0.9, 0) },
            Factors(bs.Single(c => c.LeadingVariableLoadId == q1.Id)));
        AssertFactors(new() { [g.Id] = (1.1475, 1.0), [q1.Id] = (1.05, 0), [q2.Id] = (1.5, 0) },
            Factors(bs.Single(c => c.LeadingVariableLoadId == q2.Id)));
    }

    private static void AssertFactors(Dictionary<Guid, (double Sup, double Inf)> expected, Dictionary<Guid, (double Sup, double Inf)> actual)
    {
        Assert.Equal(expected.Keys.Order(), actual.Keys.Order());
        foreach (var (id, (sup, inf)) in expected)
        {
            Assert.Equal(sup, actual[id].Sup, 6);
            Assert.Equal(inf, actual[id].Inf, 6);
        }
    }
}
