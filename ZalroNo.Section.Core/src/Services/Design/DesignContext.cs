using System.Collections.Immutable;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
///     The single-spot domain snapshot a design run reads from.
///     <para>
///         <b>What it owns.</b> Every value a candidate's pass–fail verdict
///         depends on but which never varies across candidates: the committed
///         geometry; materials and their γ-applied strength chain; the EC2
///         compression-block factors; the resolved design code; the
///         max-over-combinations action envelope in kN and kN·m with its
///         sign-regime classification; and the prune context. The
///         candidate-varying inputs — width and height — are supplied by the
///         callers, never this record.
///     </para>
///     <para>
///         <b>The authority is a component.</b> A <c>DesignContext</c> is
///         resolved from some <see cref="ApplicationState" /> whose
///         <c>Geometry</c> <c>is</c> a <c>RectangularGeometryState</c> —
///         <c>Resolve</c> states that bound as a cast.
///     </para>
/// </summary>
public sealed record DesignContext
{
    // ─────────────────────────────────────────────────────────────────
    // Geometry
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The committed editing geometry the context was resolved from.
    /// </summary>
    public required RectangularGeometryState Geometry { get; init; }

    /// <summary>
    ///     The committed structural width in millimetres.
    /// </summary>
    public required double Width_mm { get; init; }

    /// <summary>
    ///     The committed structural height in millimetres.
    /// </summary>
    public required double Height_mm { get; init; }

    /// <summary>
    ///     The committed cross-sectional area (mm²).
    /// </summary>
    public required double Ac_mm2 { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Concrete materials
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The concrete grade's characteristic compressive strength (fck, in
    ///     MPa).
    /// </summary>
    public required double F_ck_MPa { get; init; }

    /// <summary>
    ///     The concrete design compressive strength fcd, in MPa — resolved
    ///     through the design code's version-aware <c>EC2Formulas.fcd</c>
    ///     with the National Annex's γc.
    /// </summary>
    public required double F_cd_MPa { get; init; }

    /// <summary>
    ///     The compression-stress-block factors: the rectangular block from
    ///     eta/lambda/epsilonCu3, or the parabola-rectangle block from the
    ///     grade's own parabola-rectangle parameters (reached through
    ///     <c>StressBlockFactorProjection</c>). The case is read from
    ///     <c>ConcreteState.UseParabolicRectangular</c>.
    /// </summary>
    public required CompressionBlockFactors Block { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Steel materials
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The steel grade's characteristic yield strength fyk, in MPa.
    /// </summary>
    public required double F_yk_MPa { get; init; }

    /// <summary>
    ///     The steel design yield strength fyd, in MPa. Resolved through
    ///     <c>MaterialExprs.Fyd</c> with the National Annex's γs.
    /// </summary>
    public required double F_yd_MPa { get; init; }

    /// <summary>
    ///     The steel elastic modulus Es, in MPa (converted from the grade's
    ///     GPa value).
    /// </summary>
    public required double Es_MPa { get; init; }

    /// <summary>
    ///     The concrete partial-safety factor γc the resolved design code's
    ///     National Annex applies.
    /// </summary>
    public required double GammaConcrete { get; init; }

    /// <summary>
    ///     The steel partial-safety factor γs the resolved design code's
    ///     National Annex applies.
    /// </summary>
    public required double GammaSteel { get; init; }

    /// <summary>
    ///     The shear-strength formula's CRd,c coefficient — computed once
    ///     from the National Annex's <c>GetCRdc</c> applied to its γc and the
    ///     concrete's shear aggregate.
    /// </summary>
    public required double ShearCRdc { get; init; }

    /// <summary>
    ///     The shear-strength formula's minimum-coefficient core, resolved
    ///     through the National Annex's <c>VMinCoefficient</c>.
    /// </summary>
    public required double ShearCvMin { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Action envelope (max over the summary combinations)
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The maximum |Mx|, in kN·m, over the summary combinations.
    /// </summary>
    public required double MaxM_Ed_kNm { get; init; }

    /// <summary>
    ///     The maximum positive Mx, in kN·m, over the summary combinations
    ///     (0 when no case attains a positive moment) — the sagging
    ///     magnitude.
    /// </summary>
    public required double MaxSaggingM_Ed_kNm { get; init; }

    /// <summary>
    ///     The maximum positive −Mx, in kN·m, over the summary combinations
    ///     (0 when no case attains a negative moment) — the hogging
    ///     magnitude.
    /// </summary>
    public required double MaxHoggingM_Ed_kNm { get; init; }

    /// <summary>
    ///     True when no summary combination's signed N compresses.
    /// </summary>
    public required bool NoAxialCompression { get; init; }

    /// <summary>
    ///     The maximum |T|, in kN·m, over the summary combinations.
    /// </summary>
    public required double MaxT_Ed_kNm { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Bending action envelopes
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The envelope in the shear-strength unit system (every force kN,
    ///     |T| in kN·m).
    /// </summary>
    public required ImmutableArray<UlsCaseActions> UlsActions { get; init; }

    /// <summary>
    ///     The envelope as per-combination action records for the bending
    ///     check — one per summary combination.
    /// </summary>
    public required ImmutableArray<DesignActions> BendingActions { get; init; }

    /// <summary>
    ///     The member kind taken from the application state.
    /// </summary>
    public required MemberType MemberType { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Settings toggles
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The user-selected ULS failure load path. Not folded into
    ///     <see cref="PruneContext" />.
    /// </summary>
    public required UlsLoadPath UlsLoadPath { get; init; }

    /// <summary>
    ///     The minimum-eccentricity behaviour from the design-check
    ///     settings.
    /// </summary>
    public required MinimumEccentricityMode MinimumEccentricity { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Derived classifications
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     True when no summary combination carries axial or My demand and
    ///     no combination hogs — judged here once over the envelope, never
    ///     per candidate.
    /// </summary>
    public required bool PureSagging { get; init; }

    /// <summary>
    ///     The lesson-practical steel, resolved from the steel state, the
    ///     cold-worked compression source setting and
    ///     <see cref="F_yd_MPa" />.
    /// </summary>
    public required BendingLessonSteel LessonSteel { get; init; }

    /// <summary>The most tension-signed N across summary combinations, kN.</summary>
    public required double MostTensileN_Ed_kN { get; init; }

    /// <summary>The most compression-signed N across summary combinations, kN.</summary>
    public required double MostCompressiveN_Ed_kN { get; init; }

    /// <summary>The bar cover rule, resolved once.</summary>
    public required BarCoverRule BarCover { get; init; }

    /// <summary>The tension/compression bar-face dimensions (mm).</summary>
    public required BarFaces Faces { get; init; }

    /// <summary>The max aggregate nominal size dg, mm.</summary>
    public required double MaxAggregateSize_mm { get; init; }

    /// <summary>The design code resolved from the application state.</summary>
    public required Eurocode2DesignCode DesignCode { get; init; }

    /// <summary>The SLS estimate basis, resolved once per design run.</summary>
    public required SlsEstimateBasis Sls { get; init; }

    /// <summary>The material rates taken from the design criteria.</summary>
    public required MaterialRateResolution Rates { get; init; }

    /// <summary>The design objective taken from the design criteria.</summary>
    public required DesignObjective Objective { get; init; }

    // ─────────────────────────────────────────────────────────────────
    // Pruning context
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     The candidate-invariant values projected into the pruning
    ///     predicate, as one sealed value rather than loose arguments.
    /// </summary>
    public LongitudinalPruneContext PruneContext => new() {
        Width_mm = Width_mm,
        Height_mm = Height_mm,
        Ac_mm2 = Ac_mm2,
        IsRectangular = true,
        F_cd_MPa = F_cd_MPa,
        F_yd_MPa = F_yd_MPa,
        Block = Block,
        MaxSaggingM_Ed_kNm = MaxSaggingM_Ed_kNm,
        MaxHoggingM_Ed_kNm = MaxHoggingM_Ed_kNm,
        NoAxialCompression = NoAxialCompression,
        PruneMargin = 0.15
    };

    // ─────────────────────────────────────────────────────────────────
    // Resolution
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    ///     Resolves a <see cref="DesignContext" /> from an
    ///     <see cref="ApplicationState" /> whose geometry is a
    ///     <see cref="RectangularGeometryState" />. Empty load-case list is
    ///     tolerated — no forces attached yields zero-filled action
    ///     envelopes, never a crash. A non-rectangle geometry fails the
    ///     cast.
    /// </summary>
    public static DesignContext Resolve(
        ApplicationState state, DesignCriteria criteria)
    {
        // The cast is the only check that the geometry is rectangular. Any other geometry throws
        // InvalidCastException here, before any strength or load is read.
        RectangularGeometryState geometry = (RectangularGeometryState)state.Geometry;
        // The design code is created once, and every partial factor, shear coefficient, cover rule
        // and SLS basis below reads the same National Annex from it. The γ values stored on the
        // record are therefore the ones used in fcd, fyd and CRd,c.
        Eurocode2DesignCode      designCode = state.DesignCode.CreateDesignCode();
        IEurocode2NationalAnnex  annex      = designCode.NationalAnnex;

        // fck is the grade's characteristic strength. It feeds fcd, eta and lambda, so all three
        // stay consistent with one grade.
        double fck = state.Concrete.Grade.Fck_MPa;
        // fcd depends on the code version as well as on fck and γc. Changing only the annex or
        // only the version can change fcd.
        double fcd = EC2Formulas.fcd(
            designCode.Version,
            fck,
            annex,
            annex.GammaConcrete);

        // Which block variant is built depends only on UseParabolicRectangular. Both variants are
        // stored as CompressionBlockFactors, so downstream checks and the prune context see one
        // type.
        CompressionBlockFactors block;
        if (state.Concrete.UseParabolicRectangular)
        {
            // The parabola-rectangle factors come from the grade through
            // StressBlockFactorProjection, not from the code version. This branch ignores eta and
            // lambda.
            ConcreteUlsBlock.ParabolaRectangle parabola =
                StressBlockFactorProjection.Parabola(state.Concrete.Grade);
            block = new CompressionBlockFactors.ParabolaRectangle(
                parabola.Alpha,
                parabola.Beta,
                parabola.EpsilonCu2);
        }
        else
        {
            // The rectangular block takes eta and lambda from the code version at this fck. The
            // grade's ultimate strain is held in per mille and is divided by 1000 into a plain
            // strain, so 3.5‰ becomes 0.0035.
            block = new CompressionBlockFactors.Rectangular(
                designCode.Version.GetEta(
                    fck.Megapascals()),
                designCode.Version.GetLambda(
                    fck.Megapascals()),
                state.Concrete.Grade.EpsilonCu3_Permille.Value / 1000d);
        }

        double fyk = state.Steel.Grade.Fyk_MPa;
        // Fyd returns an expression. Its Value is taken here as a plain MPa figure, and that
        // figure is also handed to BendingLessonSteel.
        double fyd = MaterialExprs
            .Fyd(fyk.Megapascals(), annex.GammaSteel)
            .Value.Megapascals;

        // CRd,c is computed once here from γc and the concrete's shear aggregate. A change to
        // either needs a fresh Resolve; a copy of this record made with "with" keeps the old
        // coefficient.
        double shearCRdc = annex.GetCRdc(
            annex.GammaConcrete,
            state.Concrete.ShearAggregate());
        double shearCvMin = annex.VMinCoefficient;

        // Every envelope below is built only from the list this returns. A combination left out
        // here affects no maximum, no axial flag and no PureSagging verdict.
        IReadOnlyList<LoadCombinationState> lcs =
            SectionResistanceCases.Of(state.GetAllLoadCombinationsWithResults());

        // The shear demands read one resolved PerMetreUnits, chosen by
        // whether the section is a slab.
        PerMetreUnits shearUnits = PerMetreUnits.For(state.IsSlab);

        // BendingActions — one action record per summary combination, built
        // from its cached forces and the member type.
        ImmutableArray<DesignActions> bendingActions = lcs
            .Select(lc => DesignActions.For(lc.CachedForces, state.MemberType))
            .ToImmutableArray();

        // UlsActions — the envelope across the load cases attached to the
        // state: |T| in kN·m, the two shear demands in kN, Mx and My as
        // signed kN·m and N as signed kN. When no case carries forces the
        // collection stays empty.
        ImmutableArray<UlsCaseActions> ulsActions = bendingActions
            .Select(a => {
                // Both shear demands are resolved in the per-metre units chosen for slab or
                // non-slab above. They are then read back by axis, so the Y and X values do not
                // depend on the argument order here.
                ShearDemands demands = designCode.ShearDemandsFor(
                    a.Vy, a.Vx, shearUnits, SectionAxisLetters.Section);
                // The constructor arguments are positional: |T|, the Y-axis shear, the X-axis
                // shear, Mx, My, N. Only T is made absolute. Mx, My and N keep their sign because
                // the sagging/hogging split and the axial regime tests below depend on it.
                return new UlsCaseActions(
                    System.Math.Abs(a.T.KilonewtonMeters),
                    demands.For(ShearAxis.Vy).Value.Kilonewtons,
                    demands.For(ShearAxis.Vx).Value.Kilonewtons,
                    a.Mx.KilonewtonMeters,
                    a.My.KilonewtonMeters,
                    a.N.Kilonewtons);
            })
            .ToImmutableArray();

        // Enumerable.Max and Min throw on an empty sequence, so every envelope value below guards
        // on Length and falls back to 0. With no combinations, every maximum and both N extremes
        // are 0. Example: Mx of −40 and −25 gives maxM 40, sagging Max(−25, 0) = 0 and hogging
        // Max(40, 0) = 40.
        double maxM = ulsActions.Length > 0
            ? ulsActions.Max(a => System.Math.Abs(a.Mx_kNm))
            : 0;
        double maxSaggingM = ulsActions.Length > 0
            ? System.Math.Max(ulsActions.Max(a => a.Mx_kNm), 0)
            : 0;
        double maxHoggingM = ulsActions.Length > 0
            ? System.Math.Max(-ulsActions.Min(a => a.Mx_kNm), 0)
            : 0;
        // This is stored as MostTensileN_Ed_kN, so the largest signed N is taken as the most
        // tensile. The smallest, below, is stored as the most compressive.
        double maxN = ulsActions.Length > 0
            ? ulsActions.Max(a => a.N_kN)
            : 0;
        double minN = ulsActions.Length > 0
            ? ulsActions.Min(a => a.N_kN)
            : 0;
        // T_kNm was already made absolute when UlsCaseActions was built, so this maximum is the
        // largest |T|.
        double maxT = ulsActions.Length > 0
            ? ulsActions.Max(a => a.T_kNm)
            : 0;

        // Axial regime over all summary combinations.
        bool noAxialCompression = ulsActions.All(a => !ForceRegime.Compresses(a.N_kN));
        // All returns true on an empty sequence, so with no combinations this flag and
        // noAxialCompression are both true. PureSagging then also comes out true. This test needs
        // N to be a no-demand value in every combination, which is stricter than "not tensile".
        bool noAxialTension = ulsActions.All(a => ForceRegime.IsNoDemand(a.N_kN));

        // No axial demand and no My demand in any summary combination.
        bool noAxialTensionHogging = noAxialTension
            && ulsActions.All(a => ForceRegime.IsNoDemand(a.My_kNm));

        // PureSagging — additionally, no combination hogs Mx.
        bool pureSagging = noAxialTensionHogging && maxHoggingM <= 0;

        // Es is stored in MPa from the grade's GPa value, so 200 GPa becomes 200 000 MPa. Width,
        // height and area are read from the same geometry, so they match Geometry.
        return new DesignContext {
            Geometry = geometry,
            Width_mm = geometry.Width,
            Height_mm = geometry.Height,
            Ac_mm2 = geometry.Area_mm2,
            F_ck_MPa = fck,
            F_cd_MPa = fcd,
            Block = block,
            F_yk_MPa = fyk,
            F_yd_MPa = fyd,
            Es_MPa = state.Steel.Grade.Es_GPa.Value * 1000.0,
            GammaConcrete = annex.GammaConcrete,
            GammaSteel = annex.GammaSteel,
            ShearCRdc = shearCRdc,
            ShearCvMin = shearCvMin,
            MaxM_Ed_kNm = maxM,
            MaxSaggingM_Ed_kNm = maxSaggingM,
            MaxHoggingM_Ed_kNm = maxHoggingM,
            NoAxialCompression = noAxialCompression,
            MaxT_Ed_kNm = maxT,
            UlsActions = ulsActions,
            BendingActions = bendingActions,
            MemberType = state.MemberType,
            UlsLoadPath = state.DesignCheckSettings.UlsFailureLoadPath,
            MinimumEccentricity =
                state.DesignCheckSettings.MinimumEccentricityMode,
            PureSagging = pureSagging,
            LessonSteel = BendingLessonSteel.Of(
                state.Steel,
                state.DesignCheckSettings.ColdWorkedCompressionSource,
                fyd),
            MostTensileN_Ed_kN = maxN,
            MostCompressiveN_Ed_kN = minN,
            BarCover = BarCoverRule.For(state, annex),
            Faces = BarFaces.For(state),
            Sls = SlsEstimateBasis.Resolve(state, designCode, annex),
            MaxAggregateSize_mm = state.Concrete.MaxAggregateSize_mm,
            DesignCode = designCode,
            Rates = criteria.Rates,
            Objective = criteria.Objective,
        };
    }
}
