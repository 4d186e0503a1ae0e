using ZalroNo.DesignCodes.Eurocode2.Durability;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// Interface for Eurocode 2 National Annexes. Each country's NA modifies EN 1992-1-1
/// design parameters with its own factors and procedures.
/// </summary>
public interface IEurocode2NationalAnnex
{
    /// <summary>Human-readable label shown in the navbar and anywhere else the NA is displayed.</summary>
    string Name { get; }
    /// <summary>
    /// The identifier of the official amendment an NA sits in, such as "NA-2023". Unlike
    /// <see cref="Name"/>, which is shortened, this is the document's own stamp.
    /// Null where the NA is an original publication with no amendment number of its own: the UK's May
    /// 2005 NA carries none, where the 2021 NA carries A1.2021 and the 2023 edition NA-2023.
    /// </summary>
    string? NaVersionCode => null;
    /// <summary>ISO 3166-1 alpha-2 country code (e.g., GB, DE, FR).</summary>
    string CountryCode { get; }

    // --- Partial factors ---

    /// <summary>Partial factor for concrete at ULS persistent/transient (EN 1992-1-1, R2.4.2.4(1)).</summary>
    double GammaConcrete { get; }
    /// <summary>Partial factor for reinforcing steel at ULS persistent/transient (EN 1992-1-1, R2.4.2.4(1)).</summary>
    double GammaSteel { get; }
    /// <summary>
    /// Partial factor for concrete in accidental design situations (EN 1992-1-1 Table 2.1N).
    /// UK NA default: 1.15. Section 1.8.2 selects this value; the concrete-partial-factor
    /// field above applies only to persistent and transient design situations.
    /// </summary>
    double GammaConcreteAccidental { get; }
    /// <summary>
    /// Partial factor for reinforcing steel in accidental design situations (EN 1992-1-1 Table 2.1N).
    /// UK NA default: 1.0.
    /// </summary>
    double GammaSteelAccidental { get; }

    // --- Coefficients ---

    /// <summary>Long-term compressive strength coefficient (EN 1992-1-1, 3.1.6(1)P).</summary>
    double AlphaCC { get; }
    /// <summary>Long-term tensile strength coefficient (EN 1992-1-1, 3.1.6(2)P).</summary>
    double AlphaCT { get; }

    // --- Reinforcement properties ---

    /// <summary>
    /// Minimum characteristic yield strength of reinforcing steel (EN 1992-1-1, 3.2.2).
    /// Reinforcement colour codes are requirements on steel placed in the member: a steel falling below
    /// either bound is left out of every reinforcement derivation regardless of its diameter.
    /// </summary>
    Pressure MinimumYieldStrength { get; }

    /// <summary>
    /// Maximum characteristic yield strength of reinforcing steel (EN 1992-1-1, 3.2.2). The upper end
    /// of the colour-code band: a NA for steels outside 400-550 MPa sets its own limits rather than
    /// reusing these.
    /// </summary>
    Pressure MaximumYieldStrength { get; }

    /// <summary>
    /// Whether this NA uses structural class as an independent design parameter.
    /// When false, structural class values are derived from exposure class combinations.
    /// </summary>
    bool IsStructuralClassUsed { get; }

    // --- Durability (Table 4.4N) ---

    /// <summary>
    /// Gets the minimum cover to reinforcement (cmin,dur) in accordance with Table NA.4.4N.
    /// </summary>
    /// <param name="exposureClass">The exposure class of the structure.</param>
    /// <param name="durability">Durability input parameters.</param>
    /// <param name="steelType">The reinforcement type, which determines which durability table applies.</param>
    /// <returns>The coupled result: the requirement, the selected structural class when produced, a note when due, and the clause being read.</returns>
    CoverDurability GetMinimumCoverDurability(Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability, SteelType steelType);

    /// <summary>
    /// Gets the minimum cover to reinforcement (cmin,dur) directly from exposure class.
    /// Used when the NA doesn't have an independent structural class table.
    /// </summary>
    Length GetMinimumCover(Eurocode2.Durability.ExposureClass exposureClass);

    /// <summary>
    /// Tolerance Δc,dev (mm). UK default 10 mm.
    /// </summary>
    Length CoverTolerance { get; }

    // --- Concrete requirements (Table 4.5N) ---

    /// <summary>
    /// Minimum concrete grade and whether the flag row was added.
    /// </summary>
    (string Grade, bool HadFlag) GetMinimumConcreteGrade(Eurocode2.Durability.ExposureClass exposureClass);

    /// <summary>
    /// Reference for the citation in the report (e.g. "NA-2023 Cl. 4.4N Table NA.4.4N").
    /// </summary>
    string MinimumConcreteGradeReference { get; }

    /// <summary>
    /// Note shown with the minimum concrete grade; empty when there is none.
    /// </summary>
    string MinimumConcreteGradeNote => "";

    /// <summary>
    /// Maximum w/c or equivalent concrete content limit, or null if not specified.
    /// </summary>
    double? GetMaximumVctEkv(Eurocode2.Durability.ExposureClass exposureClass);

    /// <summary>
    /// Reference for the w/c or equivalent concrete content citation.
    /// </summary>
    string MaximumVctEkvReference { get; }

    /// <summary>
    /// Minimum concrete grade for freeze-thaw resistance.
    /// </summary>
    /// <description>
    /// The National Annex column on every one of these surfaces refers only to the subscript
    /// ("NA is referring to the subscript"), and nothing upstream fixes which subscript is in force for a
    /// given application: the grade depends on whether it is in force, and the subscript in force is the
    /// NA's own note, traced in the step record. A curve defined for M1 under every NA, so any NA that
    /// has an M2 curve can evaluate it.
    ///
    /// A national minimum, per DENOTE this constrains the concrete's use and never its production: use
    /// another concrete whose grade is no less than it, and any required property is met by checking the
    /// constituents and the mix. That is incorporated wholesale - the strength and the constituents -
    /// and production is out by definition, so no check asks it of a particular batch.
    /// </description>
    (string Grade, bool HadFlag) GetMinimumConcreteGrade(Eurocode2.Durability.FreezeThawClass freezeThawClass);

    /// <summary>
    /// Maximum w/c or equivalent concrete content limit for freeze-thaw, or null if not applicable.
    /// </summary>
    double? GetMaximumVctEkv(Eurocode2.Durability.FreezeThawClass freezeThawClass);

    /// <summary>
    /// Minimum cover to reinforcement (cmin,dur) for freeze-thaw, or null if not applicable.
    /// </summary>
    Length? GetMinimumCover(Eurocode2.Durability.FreezeThawClass freezeThawClass);

    /// <summary>
    /// Maximum crack width (mm) for freeze-thaw, or null if no limit applies.
    /// </summary>
    Length? GetMaxCrackWidth(Eurocode2.Durability.FreezeThawClass freezeThawClass);

    /// <summary>
    /// Coefficient k for the given member height.
    /// </summary>
    double GetKFactor(Length height);

    /// <summary>
    /// Coefficient k3 of the maximum crack spacing, from the bar diameter and the cover.
    /// </summary>
    double GetCrackSpacingK3(Length phi, Length cover);

    /// <summary>
    /// The model behind <see cref="GetCrackSpacingK3"/>.
    /// </summary>
    CrackSpacingK3Model CrackSpacingK3Model { get; }

    // =========================================================================
    //  Crack Control (Section 7.3)
    // =========================================================================

    /// <summary>
    /// Maximum crack width (w_max) from Eq. NA.7.9 (square root interpolation).
    /// Covers classes without a fixed limit, or where the limit varies with cover.
    /// Flag rows override: 0.3 mm for CCC1, X0beta for others.
    /// </summary>
    Length? GetMaxCrackWidth(Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability);

    /// <summary>
    /// Maximum allowable crack width (w_max) without considering section sizing as requirement 12 prescribes. Returns `null` when no crack control applies.
    /// </summary>
    Length? GetMaxCrackWidth(Eurocode2.Durability.ExposureClass exposureClass);

    /// <summary>
    /// Step 12's minimum-member-width scaling of w_max, applied where it differs from step 11's cover
    /// scaling. Guidance, not a paraphrase: Note 08 raises a Concern that the two scale the same way for
    /// exposure classes 2 and 3 but not for the chemical and freeze-thaw classes, "suggesting the designer
    /// should consider whether h or h_min is more appropriate" - so for Q and F this differs only by which
    /// dimension it reads.
    /// </summary>
    CrackWidthCoverScaling CrackWidthCoverScaling { get; }

    /// <summary>
    /// The flag-free-and-otherwise-covered decision that selects step 11's crack-width-cover factor,
    /// for where it differs from <see cref="ReinforcedCrackWidthCombination"/>, which this shares this
    /// record's fields with but does not share the fallback.
    ///
    /// Where an NA computes a curve for a name it sets no flag against - Wales's is the one such case,
    /// XS2/XS3/XSa to XSd, X4, B, D to H - before this hook that name fell past every branch to
    /// XC1/"All others" and read Table NA.7.12 as XC1's value of 1.00. They are not in fact absent from
    /// the tables: each falls in one of XC1's code ranges, whose flaggedness is '-' (not flagged) and
    /// whose condition is the same 'Indifferent', so the default branch read the same value the named
    /// behaviour reads.
    /// </summary>
    CrackWidthCoverFactor GetCrackWidthCoverFactor(Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability, MemberNominalCovers covers, CrackWidthColumn column);

    /// <summary>
    /// Step 12's direct read of Table NA.7.8N's w/c limit (Note 10), bypassing the step 6 tables.
    /// Step 6's NA reading carries the UK flags (XC2 and XC3 to 0.5, XC2's FL+SI to 0.4, SRPC's F to 0.5);
    /// at step 12 those do not gate, and PC+ carries no 0.45 limit at all, only the 0.5 code range.
    /// </summary>
    ExposureTable<ReinforcedCrackWidthCombination> ReinforcedCrackWidthCombination { get; }

    /// <summary>
    /// The NA's floor on EN 1992-1-1's effective depth d = h - c_nom - 0.5*phi in step 11, for where it
    /// differs; Wales needs none, its worked example being no more onerous than this without one.
    /// Applied in the limit check only - step 11's own packing line shows d unfloored.
    ///
    /// Where the NA contributes none the member's nothing.
    /// </summary>
    EffectiveTensionDepthFloor EffectiveTensionDepthFloor { get; }

    /// <summary>
    /// Gets the max crack width from requirement 12 as num / (denom * web_factor * bending_factor * limit_state_factor),
    /// per Wales 7.3.2's footnote. `num` carries the crack-width units this NA defines (0.3/0.4 mm from the NA's
    /// tables). `null` where Table 7.3N assigns none, which signals class-2 method 1.
    /// </summary>
    Length? GetMaxCrackWidth(Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability, MemberNominalCovers covers);


    /// <summary>Reference citation for w_max.</summary>
    string MaxCrackWidthReference { get; }

    // =========================================================================
    //  Crack Control — Crack Safety Factor (Section 7.3.1)
    // =========================================================================

    /// <summary>
    /// Crack safety factor ζ from Table NA.7.4N/7.5N with Regulation 7 flags.
    /// </summary>
    double GetCrackSafetyFactor(Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability);

    /// <summary>Reference citation for ζ.</summary>
    string CrackSafetyFactorReference { get; }

    /// <summary>
    /// Whether this NA differentiates crack safety factor by safety class (Table 13.1N).
    /// UK NA does not use safety class. Installed jurisdictions set this (DENOTE has ζ per class).
    /// </summary>
    bool UsesSafetyClassFactor { get; }

    // --- Shear (Section 8.2) ---

    /// <summary>
    /// The model behind <see cref="GetCRdc"/>.
    /// </summary>
    CRdcModel CRdcModel { get; }

    /// <summary>
    /// Shear strength coefficient C_Rd,c for VRd,c. UK NA effective value includes alpha_cc.
    /// </summary>
    double GetCRdc(double gammaConcrete, ShearAggregate aggregate);

    /// <summary>
    /// Minimum concrete shear strength V_min for VRd,c. UK NA value: 0.035 × k^(3/2) × fck^(1/2).
    /// </summary>
    double GetVMin(double k, Pressure fck);

    /// <summary>
    /// Coefficient a where vmin,c = a × k^(3/2) × fck^(1/2). UK NA value: 0.035.
    /// </summary>
    double VMinCoefficient { get; }

    /// <summary>
    /// Maximum concrete contribution to shear strength. UK NA: 0.5 × αcw × bw × z × ν × fcd.
    /// </summary>
    ShearConcreteStrengthLimit ShearConcreteStrengthLimit { get; }

    /// <summary>
    /// Upper limit on the inclined-branch strain ε_ud, which bounds the uncracked-member branch that the
    /// flange check rides on. EN 1992-1-1 9.2.3(P1)(b) leaves it to the NA; Section 3's Notes 02 and 08
    /// fix the reading: under the base tri-linear branch it is read as fyd/(Es x f_yd,max), and under
    /// NA-2021's elastic a UK NA that tables ULS strain sets it as a fraction of that - 9/10 for the
    /// UK's B500, 37/40 for XD3, P and T under NA-2021, six tabulated rows in all - with two reported
    /// as reviewer interventions, not NA policy, because NA-2021 3.2.4(1) states only that the material
    /// model may be modified.
    /// </summary>
    InclinedBranchStrainLimit InclinedBranchStrainLimit { get; }

    /// <summary>
    /// NA 2023/2024's remaining k1 substitutions (NA 2023 9.2.2(6)/9.2.3(4), NA 2024 8.5.2(6)/8.5.3(4)):
    /// the one-bar-in and one-bar-above clear space cover the longitudinal group, so the bar-to-link node
    /// reads 0.6 and bar-to-stack keeps EN 1992-1-1's 0.6, with NA-2023 Type 2 adding that 9.2.3(4)
    /// "will be used for k1 in all design situations". None of the three depends on bar diameter.
    /// </summary>
    BarClearSpacingK1 BarClearSpacingK1 { get; }

    /// <summary>
    /// Limits on moment redistribution.
    /// </summary>
    MomentRedistributionLimits MomentRedistributionLimits { get; }

    /// <summary>
    /// Minimum area of shear reinforcement A_sw,min for φ ≥ 5 mm rebar (EN 1992-1-1, 9.2.2(5),
    /// NA Type 1 approved 7 Jul 2021). UK: 0.08 × √fck / fyk. A_sw/s = 0.0050 at fck = 30 MPa,
    /// fyk = 434.8 MPa.
    ///
    /// A_sw/s = 0.08 x sqrt(f_ck) / f_yk. The coefficient is Type 1 National Choice value c,w in
    /// EN 1992-1-1 9.2.2(5) and Table 1.1; it was also the last of the category-1 substitutions
    /// approved ahead of NA-2023's publication, and NA-2023 carries it unchanged.
    /// </summary>
    MinimumShearReinforcementCoefficient MinimumShearReinforcementCoefficient { get; }

    /// <summary>
    /// Beam longitudinal/transverse spacing limits from EN 1992-1-1 9.2.1.1(3), unchanged by NA-2021.
    /// </summary>
    BeamLinkSpacingLimits BeamLinkSpacingLimits { get; }

    /// <summary>
    /// Lower cot θ limit from the best-practice literature (DENOTE 1.12.4, ACI 318-19 23.6.3.4),
    /// not the UK NA. 2.5.
    /// </summary>
    double CotThetaMin { get; }

    /// <summary>
    /// Upper cot θ limit from EN 1992-1-1 6.2.3(2), which NA-2021 1.6.3(2) leaves on its original
    /// line with no national change. 2.5.
    /// </summary>
    double CotThetaMax { get; }

    /// <summary>
    /// The upper cot θ limit for a prestressed member; the general <see cref="CotThetaMax"/> where the annex
    /// sets no other.
    /// </summary>
    double CotThetaMaxPrestressed { get; }

    /// <summary>
    /// Coefficient on NEd/Ac in the axial-stress-corrected ν1 factor:
    /// ν1 = 0.7 − K1 × NEd/Ac ≥ 0.4. UK NA value: 0.0264.
    /// </summary>
    ShearAxialStressK1 ShearAxialStressK1 { get; }

    /// <summary>
    /// The minimum cot θ when the section is under net axial tension, per NA-2021 6.2.3(2)'s
    /// tie lowering: EN threads the EC2 1.0-by-5.0 limits down to NA-2021 0.4-by-2.5 down to 0.4 under
    /// axial tension, holding 2.5 under axial compression. UK value: 0.4.
    /// </summary>
    CotThetaUnderAxialTension CotThetaUnderAxialTension { get; }

    /// <summary>
    /// Coefficient on Ac and fcd in the biaxial shear combination check: k = λ + (1 − λ)/(1 + 1.2√(fcd/ac)).
    /// UK NA value: 1.2 (EN 1992-2 §6.2.3(3)).
    /// </summary>
    BiaxialShearDemand BiaxialShearDemand { get; }

    /// <summary>
    /// Permissible cot θf per DAb vol.7 part 3 5-5, Wales 6.2.3(4)(b). 0.5 to 2.0, as for a beam web arm.
    /// </summary>
    CotThetaFRange CotThetaFCompressionFlange { get; }

    /// <summary>
    /// Permissible cot θf per DAb vol.7 part 3 5-5, Wales 6.2.3(4)(b). 1.5 to 3.0, slightly steeper
    /// than the compression flange's 2.0.
    /// </summary>
    CotThetaFRange CotThetaFTensionFlange { get; }

    /// <summary>
    /// k in VEdi = β·VEd + vEd·hf·cot θf / k, the flange longitudinal shear arm length fraction.
    /// UK NA value: 1.8.
    /// </summary>
    double WebFlangeShearK { get; }

    /// <summary>
    /// Slab main and distribution bar maximum spacing from EN 1992-1-1 7.3.3(2), unchanged by
    /// NA-2021 (which leaves 7.3.3(2) on its original line): 150 mm for every zone, against EN's
    /// withdrawn 250/400 road-bridge deck pair.
    /// </summary>
    SlabMaxSpacing SlabMaxSpacing { get; }

    /// <summary>
    /// NA 2023 9.5.2(3): the 0.10 N_Ed floor is dropped for cast-in-situ columns, where 9.5.2(2)'s own
    /// floor of 0.15 NPl,Rd stands alone.
    /// </summary>
    ColumnMinimumReinforcement ColumnMinimumReinforcement { get; }

    /// <summary>
    /// Material-independent maximum area, and where the member needs none - NA 2023 9.5.2(4) is
    /// "Revised presentation, no technical change" and the three NAs carry identical values.
    /// </summary>
    MaximumReinforcement BeamMaximumReinforcement { get; }

    /// <summary>
    /// The column maximum below is the outside-lapped-section, outside-the-section-of-a-bar case. The
    /// remaining Note leaves "are required": two diameters of a lapped bar are the clean revision.
    /// </summary>
    MaximumReinforcement ColumnMaximumReinforcement { get; }

    /// <summary>
    /// 9.5.3(3): 15 phi where the longitudinal steel is at the 0.02 Ac maximum over a 1 m wall.
    ///
    /// NA-2021 revised this from the long-standing 12 phi, which NA-2023 9.5.3(3)'s note refers to as
    /// "EN 1992-1-1:2004".
    /// </summary>
    ColumnLinkSpacing ColumnLinkSpacing { get; }

    /// <summary>
    /// 8 mm outside a lap, 32 mm within one: the member end of EN 1992-1-1 page 130 note 1.2, carried
    /// by both NAs.
    ///
    /// NA 2023 8.12(8) drops the floor to 6 mm outside a lap for the class I network arch hangers of the
    /// UK NA's 7.7.1; the 32 mm within one stands unchanged.
    /// </summary>
    Length ColumnMinimumBarDiameter { get; }

    /// <summary>
    /// Wall vertical steel floors against thermal cracking - neither NA's major 2021 revision, which is
    /// the 0.4/0.8 % maxima and the nominally-reinforced classification now being removed by an
    /// approved revision.
    ///
    /// NA-2021 7.5.2(1)A: the same values plus the seismic minimum of 3.2.5(3), calling the reader to
    /// check that check rather than carrying it here.
    /// </summary>
    WallMinimumVerticalReinforcement WallMinimumVerticalReinforcement { get; }

    /// <summary>
    /// Wall vertical steel ceiling against thermal cracking; the preceding note's Wales analogue at
    /// 5.6 phi spacing.
    ///
    /// NA-2021 7.5.2(2)A: the two-face 0.4% over the middle 50% of the length and the 0.8% elsewhere,
    /// preserving the shortest to the east end (E+W)/2 of Eq 7.AA - the same precedence produces the
    /// 0.6%, equal split, as the published middle-67% equivalent would.
    /// </summary>
    WallMaximumVerticalReinforcement WallMaximumVerticalReinforcement { get; }

    /// <summary>
    /// σ_cp x A_p,ext for an unbonded or pre-tensioned tendon - EN 1992-1-1 5.10.8(3); unchanged by
    /// NA-2021, which leaves 5.10.8(3) on its original line.
    /// </summary>
    LowerPrestressFactor LowerPrestressFactor { get; }

    /// <summary>
    /// σ_sp,max x A_sp for a post-tensioned bonded tendon - EN 1992-1-1 5.10.8(5); unchanged by NA-2021.
    /// </summary>
    UpperPrestressFactor UpperPrestressFactor { get; }

    /// <summary>
    /// 6.46%, 72.2%, 42.8% x fck - the three serviceability stress limits, Note 06's second worked
    /// issue; unchanged by NA-2021.
    /// </summary>
    ServiceabilityStressLimits ServiceabilityStressLimits { get; }

    /// <summary>
    /// EN 1992-1-1 5.10.8(2)'s 100-1000 MPa unbonded band, which NA-2023 revises to 100-500 MPa; NA
    /// 2024 section 2.15 carries that revision, as EN 1992-2 5.10.8(2)NA added by EI2 section 9.2,
    /// and withdraws DAb Table DK.2's one entry adopting 700.
    ///
    /// NA-2021 5.10.8(2) is the one clause it withdraws wholesale and substitutes with its own rule,
    /// carrying the base clause's variables and the withdrawal flag; its Eq 5.39 is no sourced value and
    /// sits at the record-only band of EN 1992-2 5.10.8(2)NA, the NA-2024 revision superseding NA-2021.
    /// </summary>
    Pressure GetUnbondedTendonStressIncrease();

    /// <summary>
    /// The unbonded tendon's γ_{M,ebt}, as EN 1992-2 6.4.3(2)P replaces EN 1992-1-1 2.4.2.4(1)'s 1.15.
    ///
    /// A safety-convention question for the tendon alone where the steel safety factor already
    /// telegraphs it: on Note 02 it applies to reinforcement bars and to unbonded prestressing tendons
    /// as distinct cases. NA-2021 8.6(1) reads 1.15, UK's "EN1 value has been adopted";
    /// the Danish 1.75 and Finnish 1.2 standing apart from the shared 1.15 is what names it.
    /// </summary>
    double GetPrestressingSteelSafetyFactor();

    /// <summary>
    /// NA 2024 7.3.1(108A)'s opening alternative, Eurocode 2 7.3.1(109)'s crack control for prestressed
    /// members with and without bonded tendons; NA-2021 and NA-2023 leave it the original (109).
    /// </summary>
    PrestressBondedCrackControlScheme PrestressBondedCrackControlScheme { get; }

    /// <summary>
    /// Default for an annex that does not override it: the mean tensile strength fctm, with
    /// fctk_005, the exposure class and the durability inputs all ignored. An annex that divides by
    /// ζ overrides this together with the three labels below.
    /// </summary>
    UnitsNet.Pressure GetCrackingStress(UnitsNet.Pressure fctm, UnitsNet.Pressure fctk_005, Eurocode2.Durability.ExposureClass exposureClass, DurabilityInputParameters durability) => fctm;

    /// <summary>
    /// The labels and the form tag describe the default fctm; an annex that overrides
    /// GetCrackingStress overrides these too, or reports would name the wrong formula.
    /// </summary>
    string CrackingStressFormulaLabel => @"f_{\mathrm{ctm}}";
    string CrackingStressPlainLabel => "the mean tensile strength";

    /// <summary>
    /// Changing the formula without changing this tag leaves the two out of step for any caller
    /// that branches on the tag.
    /// </summary>
    CrackingStressForm CrackingStressForm => CrackingStressForm.Fctm;
}
