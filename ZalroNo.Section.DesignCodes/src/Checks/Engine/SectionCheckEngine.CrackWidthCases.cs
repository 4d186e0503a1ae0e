/*
 * Turns one load case's solved cracked state into a crack-width outcome, either for a general
 * section on its neutral-axis frame or for a reinforced slab strip read per metre. Each evaluator
 * first settles the case when the tension face stays closed or no steel is in tension, and routes
 * bare faces to NoSteelOnTensionFace. It then lets UnsizedBeyondMidDepth skip the case, and only
 * after that builds CrackWidthParameters for bars or bonded tendons and hands them to Size. The
 * name lists filled here, such as unbuilt and tendons-alone cases, are shared evaluator state that
 * Conclude reads later to word the not-implemented note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class CrackWidthCaseEvaluator
    {
        /// <summary>
        /// One case on its neutral-axis frame: settled where no steel is in tension, skipped or ranked unbounded on a
        /// bare face, not built where bonded tendons alone control a post-tensioned section, otherwise sized on the
        /// controlling steel.
        /// </summary>
        private CrackWidthCaseOutcome EvaluateOnNaFrame(IDesignCase loadCase, CrackWidthNaFrame frame,
            ReinforcementStresses bars, BendingSense uncrackedTensionFace, bool bareFaceOpens, CrackedSectionWalk? walk,
            ConcreteStiffness stiffness)
        {
            // A top tension face maps to Top and Hogging, a bottom one to Bottom and Sagging; the
            // sense is what FaceCracks tests against the faces the SLS combinations crack.
            var face = frame.TopIsTensionFace ? CrackTensionFace.Top : CrackTensionFace.Bottom;
            var sense = frame.TopIsTensionFace ? BendingSense.Hogging : BendingSense.Sagging;
            // Only bars with stress strictly above zero count as tensile, so a bar at exactly zero
            // stress cannot control the width.
            var tensile = bars.GetAll().Where(bar => bar.Stress > Pressure.Zero).ToList();

            if (frame.Steel is CrackWidthNaFrame.ControllingSteel.NoSteel || !frame.TensionFaceOpens)
            {
                // A face that opens but is either flagged bare by the caller or holds bare tension
                // steel ranks as a bare face rather than settling.
                if (frame.TensionFaceOpens && (bareFaceOpens || frame.TensionSteel is CrackWidthNaFrame.TensionSteelPlace.Bare))
                    return NoSteelOnTensionFace(loadCase, sense);
                // Bars with no bonded strands take the rebar-in-compression wording; no bars, or
                // any bonded strand, take the nothing-in-tension wording. Both count as
                // compression-only in Conclude.
                return bars.Count > 0 && _section.BondedStrandGeometries.Count == 0
                    ? SettledInCompression(loadCase, CrackWidthCopy.RebarInCompression(loadCase.Name), CrackWidthCopy.RebarInCompressionFact)
                    : SettledInCompression(loadCase, CrackWidthCopy.NothingInTension(loadCase.Name), CrackWidthCopy.NothingInTensionFact);
            }

            // An open bare face wins here unless the tension steel lies only beyond mid-depth;
            // that case is left to UnsizedBeyondMidDepth below.
            if (bareFaceOpens && frame.TensionSteel is not CrackWidthNaFrame.TensionSteelPlace.OnlyBeyondMidDepth)
                return NoSteelOnTensionFace(loadCase, sense);
            // A non-null outcome means the case is skipped; null lets sizing go on.
            if (UnsizedBeyondMidDepth(loadCase, frame.TensionSteel, sense) is { } unsized)
                return unsized;

            switch (frame.Steel)
            {
                case CrackWidthNaFrame.ControllingSteel.TendonsAloneInBand:
                    // The name is recorded so Conclude can list it in the tendons-alone
                    // not-implemented note.
                    _tendonsAloneInBandCaseNames.Add(loadCase.Name);
                    return NotSized(loadCase, CrackWidthCopy.TendonsAloneInBandNotImplementedFact);

                case CrackWidthNaFrame.ControllingSteel.TendonControlled tendonControlled:
                    return SizedOnTendons(loadCase, frame, face, tendonControlled.Tendons);

                // The pattern needs a non-null Bars band, so bar-controlled steel without one
                // falls to the default branch and ranks as a bare face.
                case CrackWidthNaFrame.ControllingSteel.BarControlled { Bars: { } bandBars } barControlled:
                {
                    // Bars control the band, but none carries tension, so the case settles in
                    // compression.
                    if (tensile.Count == 0)
                        return SettledInCompression(loadCase, CrackWidthCopy.RebarInCompression(loadCase.Name), CrackWidthCopy.RebarInCompressionFact);
                    // The steel stress is read at the most stressed bar in tension.
                    var bar = tensile.MaxBy(stress => stress.Stress)!;
                    // Fctm, Ecm and the origin come from the topping's grade when a staged topping
                    // holds the bar, and from the section values otherwise.
                    var (fctm, ecm, origin) = ConcreteAround(bar);
                    // A band without spacing passes null spacing. The strain ratio is 1.0 in the
                    // tie state and 0.0 otherwise. The tendon credit is null when no bonded band
                    // accompanies the bars.
                    var parameters = CrackWidthParameters.Create(
                        bar.Stress, _fck, fctm, _Es, ecm,
                        Length.FromMillimeters(bandBars.Cover_mm), Length.FromMillimeters(bandBars.PhiEq_mm),
                        bandBars.Spacing_mm is { } spacing ? Length.FromMillimeters(spacing) : null,
                        Length.FromMillimeters(frame.D_mm), Length.FromMillimeters(frame.H_mm), Length.FromMillimeters(frame.X_mm),
                        frame.StressedSteelAt(bar.Location), frame.EffectiveTensionArea, bandBars.AsEff,
                        _project.ReinforcementBond, frame.Scope, _project.CrackWidthStrainLevel,
                        strainRatio: frame.IsTieState ? 1.0 : 0.0,
                        bondedTendons: CreditOf(barControlled.Tendons));
                    // The cast relies on Create having produced bar-controlled steel; only its
                    // StressOrigin is replaced, with the walk taking precedence over the
                    // stiffness.
                    parameters = parameters with
                    {
                        ControllingSteel = (CrackControllingSteel.Bars)parameters.ControllingSteel with
                        {
                            StressOrigin = StressOriginOf(walk, stiffness, bar.Location),
                        },
                    };
                    // The origin from ConcreteAround, not the section's cracked state, travels
                    // into Size.
                    return Size(loadCase, face, origin, parameters);
                }

                default:
                    return NoSteelOnTensionFace(loadCase, sense);
            }
        }

        // Bonded tendons alone control: sized on the tendon stress change for pre-tensioned strands, not built for
        // post-tensioned tendons.
        private CrackWidthCaseOutcome SizedOnTendons(IDesignCase loadCase, CrackWidthNaFrame frame, CrackTensionFace face,
            CrackWidthNaFrame.BondedTendonBand tendons)
        {
            // Any tensioning other than pre-tensioned, or a band without a cracked tendon stress,
            // records the name for the not-implemented note and leaves the case unsized.
            if (_tensioning is not TendonTensioning.PreTensioned || tendons.SigmaPCracked is not { } sigmaPCracked)
            {
                _unbuiltCaseNames.Add(loadCase.Name);
                return NotSized(loadCase, CrackWidthCopy.BondedTendonCrackWidthNotImplementedFact);
            }

            // The baseline is the area-weighted tendon stress at zero concrete strain over the
            // band's strands.
            var atZero = TendonStressAtZeroConcreteStrain.AreaWeighted(_section, [.. tendons.Strands]);
            // Within the transmission length, the prestress is replaced by the area-weighted
            // transferred stress. For example, 100 mm² at 1000 MPa and 50 mm² at 700 MPa give
            // (100000 + 35000) / 150 = 900 MPa.
            if (frame.StrandControl is CrackWidthNaFrame.StrandCrackControl.WithinTransmission within)
                atZero = atZero with
                {
                    SigmaPm = Pressure.FromMegapascals(tendons.Strands.Sum(strand => within.TransferredStressOf(strand).Megapascals * strand.Area.SquareMillimeters)
                                                       / tendons.Strands.Sum(strand => strand.Area.SquareMillimeters)),
                };
            // When a prestress instant is set, the baseline is read at that instant, with the
            // characteristic flag passed along.
            if (_prestressInstant is { } instant)
                atZero = atZero.ReadAt(instant, _atCharacteristic);
            // No stress gain over zero concrete strain: no crack opens at the tendons.
            if (!(sigmaPCracked > atZero.Stress))
                return SettledInCompression(loadCase, CrackWidthCopy.NothingInTension(loadCase.Name), CrackWidthCopy.NothingInTensionFact);

            var strands = _crackSpacing.Strands;
            // The band is non-null here, so CreditOf cannot return null. Section-wide Fctm and Ecm
            // are used, and the case is sized on the section's cracked state, without the topping
            // lookup.
            var parameters = CrackWidthParameters.CreateBondedTendonControlled(
                sigmaPCracked, atZero, CreditOf(tendons)!.Value, _fck, _fctm, _Ecm,
                Length.FromMillimeters(tendons.Cover_mm(strands)),
                tendons.Spacing_mm is { } spacing ? Length.FromMillimeters(spacing) : null,
                Length.FromMillimeters(frame.D_mm), Length.FromMillimeters(frame.H_mm), Length.FromMillimeters(frame.X_mm),
                frame.MostStrainedBar, frame.EffectiveTensionArea, frame.Scope, _project.CrackWidthStrainLevel,
                strainRatio: frame.IsTieState ? 1.0 : 0.0);
            return Size(loadCase, face, _crackedState, parameters);
        }

        /// <summary>
        /// A null band gives no credit; otherwise the band's effective area and diameter pair with
        /// the strand bond-strength ratio.
        /// </summary>
        private BondedTendonCredit? CreditOf(CrackWidthNaFrame.BondedTendonBand? tendons) =>
            tendons is null ? null : new BondedTendonCredit(tendons.ApEff, tendons.PhiP, _crackSpacing.Strands.BondStrengthRatio);

        /// <summary>
        /// A reinforced slab strip, read per metre: its bar layers in the tension band set the steel, the most stressed
        /// bar the stress.
        /// </summary>
        private CrackWidthCaseOutcome EvaluateSlabStrip(IDesignCase loadCase, ConcreteSection section, ConcreteStiffness stiffness,
            SelfConsistentCrackedResult result, DesignActions actions, BendingSense uncrackedTensionFace,
            CrackWidthNaFrame.ControllingSteel.BarControlled? barControlled)
        {
            // The frame is rebuilt from the solved N, Mx and My rather than taken from the caller.
            var frame = CrackWidthNaFrame.Evaluate(section, result, result.SolvedN, result.SolvedMx, result.SolvedMy, _crackSpacing, _strandCrackControl);
            var face = frame.TopIsTensionFace ? CrackTensionFace.Top : CrackTensionFace.Bottom;
            var sense = frame.TopIsTensionFace ? BendingSense.Hogging : BendingSense.Sagging;
            var tensile = result.Field.LumpedReinforcementStresses.GetAll().Where(bar => bar.Stress > Pressure.Zero).ToList();
            // A closed face, or an open face with no bar in tension, ends the case before any
            // layer band is sought.
            if (!frame.TensionFaceOpens || tensile.Count == 0)
            {
                if (frame.TensionFaceOpens && frame.TensionSteel is CrackWidthNaFrame.TensionSteelPlace.Bare)
                    return NoSteelOnTensionFace(loadCase, sense);
                return SettledInCompression(loadCase, CrackWidthCopy.RebarInCompression(loadCase.Name), CrackWidthCopy.RebarInCompressionFact);
            }
            if (UnsizedBeyondMidDepth(loadCase, frame.TensionSteel, sense) is { } unsized)
                return unsized;

            var layers = _project.SlabLayers;
            double h_mm = frame.H_mm;
            (double AsPerMetre_mm2, double Diameter_mm, double Spacing_mm, double SpacingCover_mm)? band;
            if (frame.IsTieState)
            {
                // In the tie state, the depth comes from the national annex rule and is measured
                // only to the layers inside the tie face band.
                var depthRule = EffectiveTensionDepthRule.For(_crackSpacing.NationalAnnex);
                var depth = TieFaceDepthOverLayers(layers, frame.Face, depthRule);
                band = SlabBarLayerBands.CrackControlBand(layers, h_mm, depth.Value.Millimeters, sense);
            }
            else
            {
                // As in the minimum-reinforcement layout: the layers within h_c,ef, else the tensile zone's.
                var zone = SlabBarLayerBands.CrackControlBand(layers, h_mm, h_mm - frame.X_mm, sense);
                // Without a zone band the result is null and the case ranks as a bare face;
                // otherwise the h_c,ef band is preferred, with the zone band as fallback.
                band = zone is not null
                    ? SlabBarLayerBands.CrackControlBand(layers, h_mm, frame.BandDepth.Value.Millimeters, sense) ?? zone
                    : null;
            }
            if (band is not { } layer)
                return NoSteelOnTensionFace(loadCase, sense);

            var bar = tensile.MaxBy(stress => stress.Stress)!;
            var (fctm, ecm, origin) = ConcreteAround(bar);
            // Read per metre: a 1000 mm wide rectangle with the layer's steel area per metre, and
            // the layer spacing always given.
            var parameters = CrackWidthParameters.Create(
                bar.Stress, _fck, fctm, _Es, ecm,
                Length.FromMillimeters(layer.SpacingCover_mm), Length.FromMillimeters(layer.Diameter_mm), Length.FromMillimeters(layer.Spacing_mm),
                Length.FromMillimeters(frame.D_mm), Length.FromMillimeters(h_mm), Length.FromMillimeters(frame.X_mm),
                frame.StressedSteelAt(bar.Location),
                new EffectiveTensionArea.RectangleWithoutSection(Length.FromMillimeters(1000)),
                Area.FromSquareMillimeters(layer.AsPerMetre_mm2),
                _project.ReinforcementBond, new CrackControlSteelScope.EffectiveTensionBand(), _project.CrackWidthStrainLevel,
                strainRatio: frame.IsTieState ? 1.0 : 0.0);
            // A walk is built for each case; where WalkOf returns null, the stiffness alone sets
            // the stress origin.
            parameters = parameters with
            {
                ControllingSteel = (CrackControllingSteel.Bars)parameters.ControllingSteel with
                {
                    StressOrigin = StressOriginOf(WalkOf(section, stiffness, result, actions, loadCase), stiffness, bar.Location),
                },
            };
            return Size(loadCase, face, origin, parameters);
        }
    }
}
