/*
 * Adds three checks to the section check engine: hollow-core spalling at release, ULS shear across
 * a topping interface, and the ledge tie. Each check builds a CheckContext for its check type and
 * returns early with a refusal row (switched off, missing input, could not evaluate, or nothing to
 * check) when inputs are lacking. Spalling groups strands by their nearest web, checks each web,
 * records each evaluated web as a pseudo case and reports the worst web. Interface shear and ledge
 * tie rank the ULS resistance cases and report the governing one.
 */
using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;
using MaterialGrade = ZalroNo.Section.DomainObjects.Materials.ConcreteGrade;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Verifies spalling per web of a hollow-core plank, using the strands below the section
    /// centroid, the release tensile strength and the shortest lower transmission length of those
    /// strands.
    /// </summary>
    internal static DesignCheckResult CalculateHollowCoreSpallingCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        HollowCorePlank plank,
        SectionPrestress prestress)
    {
        CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.HollowCoreSpallingAtRelease);
        if (basis.Project.SpallingAtRelease is SpallingAtRelease.LeftToTheProducer)
        {
            return ctx.SwitchedOff("Not checked: spalling at release is left to the producer.", CheckSwitch.SpallingAtRelease);
        }
        double ftk;
        // Without a stated release tensile strength there is nothing to compare against. A
        // producer's evidence turns the row into a pass under test-evidence latitude; otherwise
        // the row reports missing input.
        if (prestress.Tendons.ReleaseTensileStrength_MPa is double stated)
        {
            ftk = stated;
        }
        else
        {
            return basis.Project.TestEvidence is ProducersEvidence producersWord
                ? ctx.PassUnderTestEvidenceLatitude(ctx.GeometryRow(0.0, null), "$f_{ct}$ not stated", DetailingCopy.SpallingTestEvidenceLatitude(producersWord), new TestEvidenceBasis.WithoutAFigure(producersWord))
                : ctx.MissingInput(MissingInputReason.ReleaseTensileStrength("Spalling is verified against the tensile strength at release from tests, and none is stated."));
        }
        // The transmission length is derived from strand layers, so with no layers the row cannot
        // be evaluated.
        if (prestress.StrandLayers.IsEmpty)
        {
            return ctx.CouldNotEvaluateGeometryRow("The transmission length at release needs the strand diameter. State it on the Prestressing page.", codePrescribedHasCombinations: false);
        }
        ConcreteBody body = plank.Body;
        IReadOnlyList<OutlineWeb>? webs = body.Webs();
        // A null web list means the cores are not side by side, so webs cannot be identified.
        if (webs == null)
        {
            return ctx.CouldNotEvaluateGeometryRow("The cores do not stand side by side, so the individual webs cannot be identified. Spalling may be verified by a fracture-mechanics design instead (EN 1168 §4.3.3.2.1 b).", codePrescribedHasCombinations: false);
        }
        HollowCoreSpallingCalculator spalling = new HollowCoreSpallingCalculator(Length.FromMillimeters(plank.OverallHeight_mm), body.Area, body.SecondMomentOfAreaX, body.CentroidY, Pressure.FromMegapascals(ftk));
        // Lookups keyed by tendon id; ToDictionary throws if an id repeats.
        Dictionary<Guid, string> names = plank.Levels.ToDictionary((NamedTendon l) => l.Id, (NamedTendon l) => l.Name);
        Dictionary<Guid, CalcValue<Pressure>> chains = prestress.TendonLosses.ToDictionary((TendonLossReport t) => t.TendonId, (TendonLossReport t) => t.Losses.SigmaPm0);
        List<(int Web, HollowCoreSpallingResult Result, IReadOnlyList<string> Tendons)> webResults = new List<(int, HollowCoreSpallingResult, IReadOnlyList<string>)>();
        List<string> blindWebs = new List<string>();
        List<string> swept = new List<string>();
        // Each placement is assigned to the web whose centre is closest in x, and groups are
        // visited in ascending web index.
        foreach (IGrouping<int, PlacedTendon> web in from p in plank.Placements
                                                     group p by NearestWeb(webs, p.X_mm) into g
                                                     orderby g.Key
                                                     select g)
        {
            // Only strands strictly below the centroid enter the spalling expression. With the
            // centroid at 100 mm, a strand at 100 mm goes to the swept list instead.
            List<PlacedTendon> crossing = (from p in web
                                           where p.Y_mm < body.CentroidY.Millimeters
                                           select p).ToList();
            swept.AddRange(from p in web
                           where p.Y_mm >= body.CentroidY.Millimeters
                           select names[p.TendonId]);
            // A web with no strand below the centroid is listed by its 1-based label and not
            // checked.
            if (crossing.Count == 0)
            {
                blindWebs.Add(HollowCoreEn1168Copy.Web(web.Key + 1));
                continue;
            }
            List<SpallingStrand> strands = crossing.Select((PlacedTendon p) => new SpallingStrand(Area.FromSquareMillimeters(p.Area_mm2), chains[p.TendonId], Length.FromMillimeters(p.Y_mm))).ToList();
            // Takes the smallest lower transmission length among the crossing strands, which is
            // the one passed to the calculator.
            CalcValue<Length> lowerTransmission = crossing.Select((PlacedTendon p) => prestress.LowerTransmissionLength(p.TendonId)).MinBy((CalcValue<Length> l) => l.Value);
            HollowCoreSpallingResult spallingResult = spalling.Check(strands, lowerTransmission, webs[web.Key].Width);
            // A null result is treated as a broken invariant, since strands below the centroid
            // should give a positive eccentricity.
            if (spallingResult == null)
            {
                throw new InvalidOperationException("Strands below the centroid act at a positive eccentricity.");
            }
            webResults.Add((web.Key, spallingResult, crossing.Select((PlacedTendon p) => names[p.TendonId]).Distinct().ToList()));
        }
        // Every web was blind, so no web result exists to report.
        if (webResults.Count == 0)
        {
            return ctx.CouldNotEvaluateGeometryRow("No strand sits below the centroid, where the spalling expression applies. Spalling may be verified by a fracture-mechanics design instead (EN 1168 §4.3.3.2.1 b).", codePrescribedHasCombinations: false);
        }
        foreach (var (web, result, _) in webResults)
        {
            // Each checked web becomes a pseudo case with a stable id built from its web index.
            rich.AddPseudoCase(ctx.Type, SpallingWebId(web), HollowCoreEn1168Copy.Web(web + 1), result);
        }
        // MaxBy keeps the first web with the highest utilization, so on a tie the lower web index
        // governs.
        var (governingWeb, governing, governingStrands) = webResults.MaxBy(((int Web, HollowCoreSpallingResult Result, IReadOnlyList<string> Tendons) w) => w.Result.UtilizationRatio)!;
        // The detail note lists each checked web with its distinct tendon names, the distinct
        // swept tendon names and the blind webs.
        return ctx.Row(governing.UtilizationRatio, HollowCoreEn1168Copy.Web(governingWeb + 1), SpallingWebId(governingWeb), governing, HollowCoreEn1168Copy.SpallingDetailNote(webResults.Select<(int Web, HollowCoreSpallingResult Result, IReadOnlyList<string> Tendons), (string, IReadOnlyList<string>)>(((int Web, HollowCoreSpallingResult Result, IReadOnlyList<string> Tendons) w) => (HollowCoreEn1168Copy.Web(w.Web + 1), w.Tendons)), swept.Distinct().ToList(), blindWebs));
    }

    /// <summary>
    /// Returns the index of the web whose centre x is nearest. With centres at 100 and 300 mm and x
    /// = 200 mm, the tie goes to index 0, the first minimum.
    /// </summary>
    private static int NearestWeb(IReadOnlyList<OutlineWeb> webs, double x_mm)
    {
        return Enumerable.Range(0, webs.Count).MinBy((int i) => Math.Abs(webs[i].CentreX.Millimeters - x_mm));
    }

    private static Guid SpallingWebId(int web)
    {
        // Gives a repeatable id per web: the web index is zero-padded into the last 12 digits, so
        // web 3 ends in 000000000003.
        return new Guid($"5ba11e00-0000-0000-0000-{web:D12}");
    }

    /// <summary>
    /// Checks longitudinal shear across the interface between a precast section and its cast
    /// topping, using condition II (composite) shear in each ULS case.
    /// </summary>
    internal static DesignCheckResult CalculateInterfaceShearCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        CancellationToken ct)
    {
        CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsInterfaceShear);
        IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();

        // Runs only once staging yields a topped section, its cast topping and the stated
        // loading-condition splits per case.
        DesignCheckResult across(ToppedSection topped, IToppedSlab cast, LoadingConditionSplits.Stated stated)
        {
            if (!cast.Roughness.HasValue)
            {
                return ctx.MissingInput(MissingInputReason.InterfaceRoughness("The interface roughness is not stated. Choose it on the Geometry page."));
            }

            InterfaceRoughness value = cast.Roughness.Value;
            // If no case carries Vy on the composite section, the check has nothing to rank.
            if (!stated.ByCase.Values.Any((LoadingConditionSplit.Stated s) => s.Composite.CarriesShear(ShearAxis.Vy)))
            {
                return ctx.NothingToCheck("Shear on the composite section (condition II) is zero in every ULS combination.");
            }
            IEurocode2NationalAnnex nationalAnnex = basis.DesignCode.NationalAnnex;
            // Uses the weaker of the topping grade and the section grade by fck. When the two are
            // equal, the section grade is taken.
            MaterialGrade materialGrade = ((cast.Grade.Fck_MPa < basis.ConcreteGrade.Fck_MPa) ? cast.Grade : basis.ConcreteGrade);
            Pressure fckPressure = Pressure.FromMegapascals(materialGrade.Fck_MPa);
            // The design tensile strength needs fctk,0.05, and its absence throws instead of
            // producing a row.
            CalcValue<Pressure> f_ctd = MaterialExprs.Fctd(Pressure.FromMegapascals((materialGrade.Fctk005_MPa ?? throw new InvalidOperationException()).Value), nationalAnnex.GammaConcrete, nationalAnnex.AlphaCT);
            Pressure f_cd = MaterialExprs.Fcd(basis.DesignCode.Version, fckPressure, nationalAnnex, nationalAnnex.GammaConcrete).F_cd.Value;
            // The lever arm comes from the composite section's shear partition. Only its
            // explanation text is replaced.
            StepExpr z = EffectiveDepthCalculator.CalculateShearTensilePartition(topped.Composite, ShearAxis.Vy).ZNode with
            {
                Explanation = "Lever arm of the composite section at the interface."
            };
            Length interfaceWidth = topped.InterfaceWidth;
            Var beta = Expr.Var("β", 1.0, null) with
            {
                Label = "share of force in the topping",
                Explanation = "Taken as 1, as if the whole compression zone lay in the topping. This is conservative."
            };
            Var sigma_n = Expr.Var("σ_n", Pressure.Zero, PressureUnit.Megapascal) with
            {
                Label = "normal stress across the interface",
                Annotation = "No compression across the interface is counted."
            };
            double nu = EC2Formulas.v(materialGrade.Fck_MPa);
            InterfaceCoefficients coefficients = InterfaceRoughnessCoefficients.Of(value);
            InterfaceSteel steel;
            // Links count as interface steel only when the topping is marked as crossed by links
            // and Y stirrups are actually provided. They are then taken at 90°.
            if (cast.LinksCrossTheInterface && basis.Project.StirrupsY.Value is ProvidedShearReinforcement provided)
            {
                CalcValue<Pressure> f_ywd = MaterialExprs.Fyd(provided.F_ywk, basis.DesignCode.GetSteelSafetyFactor());
                steel = new InterfaceSteel.Crossing(provided.A_sw, provided.Spacing, f_ywd, Angle.FromDegrees(90.0));
            }
            else
            {
                steel = InterfaceSteel.None.Instance;
            }
            // Cases with no composite Vy return null and are left out of the ranking. The message
            // covers the case where every case is left out. The absolute Vy is passed, so the sign
            // of the shear does not matter.
            DesignCheckResult result = CheckRunner<SectionCheckInput, IDesignCase>.RankToRow<InterfaceShearResult>(ctx, cases, (IDesignCase lc) => stated[lc.Id].Composite.CarriesShear(ShearAxis.Vy) ? EC2InterfaceShearCalculator.Check(stated[lc.Id].Composite.Vy.Abs(), beta, z, interfaceWidth, coefficients, f_ctd, sigma_n, nu, f_cd, steel) : null, "Shear on the composite section (condition II) is zero in every ULS combination.", null, ct);
            // The assumption note is attached only when an interface shear result was produced,
            // and it states whether links were counted.
            if (result.Popup is InterfaceShearResult)
            {
                return result with
                {
                    AssumptionNote = ((steel is InterfaceSteel.Crossing) ? "The links at this section are counted as steel crossing the interface. Each link must be anchored in the topping as well as in the beam (6.2.5(1))." : "No reinforcement crossing the interface is counted (ρ = 0), so the resistance is cohesion and friction alone.")
                };
            }
            return result;
        }

        // No ULS combination means no case to rank, which is reported as missing input.
        if (cases.Count == 0)
        {
            return ctx.MissingInput(NoUlsCombinationReason);
        }

        // Monolithic sections and staging still waiting on loading conditions are refused. Staging
        // that waits only on shrinkage is checked with its splits, just as a composite section is.
        return StagingOf(basis, cases) switch
        {
            SectionStaging.Monolithic => ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis)),
            SectionStaging.Waiting.OnLoadingConditions c => ctx.MissingInput(c.Reason),
            SectionStaging.Waiting.OnShrinkage w => across(w.Topped, w.Cast, w.Splits),
            SectionStaging.Composite c => across(c.Topped, c.Cast, c.Splits)
        };
    }

    /// <summary>
    /// Checks the ledge tie per ULS case by comparing the required tie area per millimetre with the
    /// area provided by the model.
    /// </summary>
    internal static DesignCheckResult LedgeTie(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        LedgeReactions ledges,
        CancellationToken ct)
    {
        CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LedgeTie);
        IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
        // Reading the struts yields either placed ties per case or a ready-made refusal row, which
        // is returned as it is.
        LedgeStrutReading reading = ReadLedgeStruts(ctx, basis, ledges, cases, "The ledge tie is placed against the links. Switch the links on to check it.");
        if (reading is not LedgeStrutReading.Placed placed)
        {
            return ((LedgeStrutReading.Refused)reading).Row;
        }
        var (model, bar, _) = placed;
        // Each case is scored by the largest required-to-provided ratio among its ties. The first
        // evaluated case is picked on a tie, and an unresolved case throws.
        var (governingCase, _) = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, cases, delegate(IDesignCase lc)
        {
            IEnumerable<double?> ratios = from tie in placed.ByCase[lc.Id]
                                          select new double?(RatioCheck.RatioOf(tie.Tie.Required_mm2PerMm, model.Provided_mm2PerMm));
            return ratios.Max();
        }, GoverningPick.FirstEvaluated, ct) ?? throw new InvalidOperationException($"{ctx.Type} governing case unresolved despite a loaded ledge; invariant violated.");
        // Within the governing case, the tie with the largest required area is the one derived and
        // reported, together with its ledge side and the bar label.
        SectionCheckEngine.LoadedTie worst = placed.ByCase[governingCase.Id].MaxBy((SectionCheckEngine.LoadedTie tie) => tie.Tie.Required_mm2PerMm);
        LedgeTieResult result = model.Derivation(worst.Case, worst.Ledge);
        return ctx.Row(result.UtilizationRatio, governingCase.Name, governingCase.Id, result, LedgeCopy.Read(worst.Ledge.Side, bar.Label));
    }
}
