/*
 * Computes a general hollow core plank's design web shear tension resistance, and checks whether
 * the plank is cracked in bending, using one shared stress field. Resistance first picks a failure
 * path from the transfer position and the support edge. StressField then scans the levels
 * numerically for the lowest resistance, and Derivation rebuilds the same formula symbolically at
 * that level through DistanceExpr and LayerForces, so the result carries its derivation. The
 * numeric field and the symbolic derivation must stay term-for-term alike: the scan chooses the
 * level and the expression reports the value. Lengths are in millimetres and forces in newtons, so
 * stresses come out in megapascals, with compression positive.
 */
using System.Diagnostics;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.EN1168;

internal sealed class HollowCoreGeneralWebShear(IEurocode2NationalAnnex nationalAnnex, double gamma_c)
{
    private const string Clause = "EN 1168 §4.3.3.2.2.2";
    private const string TransferClause = "EC2 8.10.2.2";
    private const double FailureLineDegrees = 35.0;
    private const double ScanStepMm = 0.5;
    /// <summary>
    /// Cotangent of 35°, about 1.428: the horizontal run of the failure line per millimetre of
    /// rise.
    /// </summary>
    private static readonly double RunPerRise = 1.0 / Math.Tan(FailureLineDegrees * Math.PI / 180.0);
    private IEurocode2NationalAnnex _nationalAnnex = nationalAnnex;
    private double _gammaC = gamma_c;

    public (CalcValue<Force> Vrdc, Var bw, TransferAtSection? transfer, PerMetreUnits units)
        Resistance(
            ConcreteSection section,
            SectionShearGeometry geom,
            Length h,
            ShearCalculationOptions options,
            HollowCoreWebShearReading.General reading)
    {
        var levels = geom.Levels
                     ?? throw new UnreachableException("A plank's shear geometry always carries its level profile.");
        // LayerTransfer.Of looks up the transfer layers by the reading's layer index, so the two
        // lists must have the same length and order.
        if (options.TransferPosition is { } transferPosition &&
            transferPosition.Layers.Length != reading.Layers.Length)
            // The reading assembled both from one strand-layer list.
            throw new UnreachableException(
                "The general expression's layers and the transfer layers come from one strand-layer list.");

        // Design tensile strength from the characteristic value, gamma_c and the national annex's
        // alpha_ct.
        var fctd = MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, _gammaC, _nationalAnnex.AlphaCT);
        var field = new StressField(levels, geom, options, reading, fctd.Value.Megapascals);
        var path = PathFor(levels, options.TransferPosition, reading.Edge);
        // y is the governing level in millimetres, and the symbolic derivation below is evaluated
        // only at that level.
        var y = field.Governing(path);

        // The transfer slot of the tuple is always null from this method.
        return (Derivation(levels, geom, h, options, reading.Edge, fctd, field, path, y).AsCalcValue<Force>(),
            Expr.Var("b_w", geom.b_w, LengthUnit.Millimeter) with {Label = "sum of web widths"},
            null, options.Units);
    }

    public bool CrackedInBending(
        ConcreteSection section,
        SectionShearGeometry geom,
        ShearCalculationOptions options,
        HollowCoreWebShearReading.General reading)
    {
        var levels = geom.Levels
                     ?? throw new UnreachableException("A plank's shear geometry always carries its level profile.");
        var fctd = MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, _gammaC, _nationalAnnex.AlphaCT).Value.Megapascals;
        var field = new StressField(levels, geom, options, reading, fctd);
        // Without a transfer position the distance is infinite, so LayerTransfer.At gives every
        // layer its full final force.
        var distance = options.TransferPosition?.DistanceFromMemberEnd.Millimeters ?? double.PositiveInfinity;
        // Only the bottom and top faces are checked, at the section moment; with compression
        // positive, the smaller value is the more tensile face.
        var extreme = Math.Min(field.StressAt(levels.BottomMm, distance, field.SectionMoment),
            field.StressAt(levels.TopMm, distance, field.SectionMoment));
        // Cracked when the tension reaches fctd; for example, with fctd = 1.5 MPa a face stress of
        // −1.6 MPa returns true.
        return extreme <= -fctd;
    }

    private static FailurePath PathFor(
        ShearLevelProfile profile,
        PretensionedTransferPosition? position,
        SupportEdge edge)
    {
        // With no stated transfer position, the prestress is taken as fully transmitted at every
        // level.
        if (position is null) return new FailurePath.FullyTransmitted();

        var edgeMm = edge.FromMemberEnd.Millimeters;
        // Distance from the member end at which the 35° line from the bottom of the support edge
        // reaches the top face; for example, edge 100 mm and depth 200 mm give 100 + 200 × 1.428 ≈
        // 386 mm.
        var lowerAtX = edgeMm + (profile.TopMm - profile.BottomMm) * RunPerRise;
        // A stated section nearer than that point is replaced by the inclined line; one at or
        // beyond it is used as a vertical section.
        return position.DistanceFromMemberEnd.Millimeters < lowerAtX
            ? new FailurePath.AlongTheLine(edgeMm, profile.BottomMm)
            : new FailurePath.AtTheSection(position.DistanceFromMemberEnd.Millimeters);
    }

    private static StepExpr Derivation(
        ShearLevelProfile profile, SectionShearGeometry geom, Length h, ShearCalculationOptions options,
        SupportEdge edge, CalcValue<Pressure> f_ctd, StressField field, FailurePath path, double yMm)
    {
        var letter = options.AxisLetters.Level(geom.Axis);
        var y = Expr.Var(SymbolDef.Simple(letter, null), Length.FromMillimeters(yMm), LengthUnit.Millimeter) with
        {
            Label = "level of the critical point",
            Explanation = path switch
            {
                FailurePath.AlongTheLine => "Lowest resistance on the 35° failure line.",
                FailurePath.AtTheSection => "Lowest resistance over the section.",
                FailurePath.FullyTransmitted => "Lowest resistance with fully transferred prestress."
            }
        };
        var c = Expr.Var(SymbolDef.Simple(letter, "c"), Length.FromMillimeters(profile.CentroidLevelMm), LengthUnit.Millimeter) with {Label = "level of the centroid"};
        var I = Expr.Var("I", geom.I, AreaMomentOfInertiaUnit.MillimeterToTheFourth) with {Label = "second moment of area"};
        // A is the area above the bottom face, that is, the whole cross-section, matching
        // StressField's _A.
        var A = Expr.Var("A", Area.FromSquareMillimeters(profile.AreaAboveMm2(profile.BottomMm)), AreaUnit.SquareMillimeter) with {Label = "area of the cross-section"};
        var A_c = Expr.Var("A_c", Area.FromSquareMillimeters(profile.AreaAboveMm2(yMm)), AreaUnit.SquareMillimeter) with {Label = "area above the level"};
        var S_c = Expr.Var("S_c", Volume.FromCubicMillimeters(profile.FirstMomentAboveMm3(yMm)), VolumeUnit.CubicMillimeter) with {Label = "first moment above the level"};
        var b_w = Expr.Var(SymbolDef.Natural("b_w").WithSubscriptSuffix(letter), Length.FromMillimeters(profile.NarrowerWidthAtMm(yMm)), LengthUnit.Millimeter) with {Label = "web width at the level"};
        var l_x = DistanceExpr(path, y, edge, options);

        var sum = (Expr?) null;
        var sumShear = (Expr?) null;
        // Layer subscripts are shown only when there is more than one layer.
        var indexed = field.Layers.Count > 1;
        foreach (var transfer in field.Layers)
        {
            int? index = indexed ? transfer.Index + 1 : null;
            var p = Expr.Var(SymbolDef.Simple(letter, "p").Indexed(index), transfer.Layer.Level, LengthUnit.Millimeter) with {Label = "level of the tendon layer"};
            var P_inf = Expr.Var(SymbolDef.Natural("P_∞").Indexed(index), transfer.Layer.FinalForce, ForceUnit.Newton) with {Label = "final prestressing force of the layer"};
            // The numeric distance at the governing level decides whether the layer is still in
            // its transmission zone and so contributes a shear term.
            var (layerForce, shear) = LayerForces(transfer, l_x, P_inf, index, path.DistanceAt(yMm));

            // Mirrors StressAt: the axial and eccentricity stress of the layer force at level y.
            var at = (1.0 / A + (c - y) * (c - p) / I) * layerForce;
            sum = sum is null ? at : sum + at;
            if (shear is not null)
            {
                // Mirrors ResistanceAt's shear factor; the extra −1 applies when the level is at
                // or below the tendon layer.
                Expr ast = A_c / A - S_c * (c - p) / I;
                if (yMm <= transfer.LevelMm) ast -= 1.0;
                sumShear = sumShear is null ? ast * shear : sumShear + ast * shear;
            }
        }
        // A zero axial force is left out, so the derivation shows no empty term; tension positive
        // means it reduces σ_cp.
        if (options.AppliedAxialForce is { } N && N.Newtons != 0)
        {
            var axial = Expr.Var("N_Ed", N, ForceUnit.Newton) with {Label = "axial force, tension positive"};
            sum = sum is null ? -axial / A : sum - axial / A;
        }
        // Uses the same moment lookup as the scan, at the governing level's distance.
        var moment = field.MomentAt(path, path.DistanceAt(yMm));
        // A positive moment lowers the stress at levels below the centroid, as in StressAt.
        if (moment != 0)
        {
            var M = Expr.Var("M_Ed", Torque.FromNewtonMillimeters(moment), TorqueUnit.NewtonMillimeter) with {Label = "design bending moment"};
            sum = sum is null ? -M * (c - y) / I : sum - M * (c - y) / I;
        }

        var f_ctd_value = f_ctd.Expr;
        // With no stress terms at all, the root reduces to √(f_ctd²) = f_ctd.
        var root = sum is null
            ? Expr.Sqrt(f_ctd_value * f_ctd_value)
            : Expr.Sqrt(Expr.Max(
                f_ctd_value * f_ctd_value + (Expr.Step("σ_cp", sum, "Concrete stress, compression positive", UnitConversion.Megapascals) with {EurocodeRef = Clause}) * f_ctd_value,
                0));
        if (sumShear is not null)
            root -= (Expr.Step("τ_cp", sumShear / b_w, "Shear stress from prestress transfer", UnitConversion.Megapascals) with {EurocodeRef = Clause});

        // Clamped at zero, unlike the scan's raw value, and then reduced for the plank depth h.
        var vrdc = Expr.Max(I * b_w / S_c * root, 0);
        return Expr.Step("V_Rd,c", En1168DepthReduction.Reduce(vrdc, h), "Web shear tension resistance", options.Units.Force) with {EurocodeRef = Clause};
    }

    /// <summary>The distance measured from the favourable member end.</summary>
    /// <remarks>Along the failure line it begins at the support edge (<c>l_x = a + (y − y_b) · k_β</c>);
    /// at a section the stated distance is taken over the whole section.</remarks>
    private static Expr? DistanceExpr(FailurePath path, Var y, SupportEdge edge, ShearCalculationOptions options)
    {
        switch (path)
        {
            case FailurePath.FullyTransmitted:
                return null;

            case FailurePath.AtTheSection at:
                return Expr.Var("l_x", Length.FromMillimeters(at.DistanceMm), LengthUnit.Millimeter) with {Label = "distance from the member end", Explanation = "Distance from the member end, as stated."};

            case FailurePath.AlongTheLine line:
            {
                var edgeExpr = Expr.Var("a", Length.FromMillimeters(line.EdgeMm), LengthUnit.Millimeter) with
                {
                    Label = "support edge from the member end",
                    Explanation = edge switch
                    {
                        SupportEdge.AtTheMemberEnd => "Member end assumed as the support edge.",
                        SupportEdge.InnerFace => "Inner edge of the support."
                    }
                };
                var bottom = Expr.Var(SymbolDef.Simple(options.AxisLetters.Level(ShearAxis.Vy), "b"), Length.FromMillimeters(line.BottomMm), LengthUnit.Millimeter) with {Label = "level of the bottom face"};
                var incline = Expr.Var("k_β", RunPerRise) with
                {
                    Label = "run of the failure line",
                    Explanation = "Cotangent of the 35° failure line."
                };
                // For example, a = 100 mm, y − y_b = 70 mm and k_β ≈ 1.428 give l_x ≈ 200 mm.
                Expr distance = edgeExpr + (y - bottom) * incline;
                return Expr.Step("l_x", distance, "Distance to the critical point", UnitConversion.Millimeters) with {EurocodeRef = Clause};
            }

            default: throw new UnreachableException();
        }
    }

    private static (Expr P, Expr? shear) LayerForces(LayerTransfer layer, Expr? l_x, Var P_inf, int? index, double l_xMm)
    {
        // With a fully transmitted path, or no transfer data for the layer, the layer acts with
        // its final force and has no transfer shear.
        if (l_x is null || layer.Transfer is not { } transfer) return (P_inf, null);

        var l_p = transfer.UpperTransmissionLength.Expr;
        var unbondedX = layer.UnbondedMm > 0
            ? l_x - (Expr.Var(SymbolDef.Natural("l_u").Indexed(index), Length.FromMillimeters(layer.UnbondedMm), LengthUnit.Millimeter) with {Label = "unbonded length of the layer"})
            : l_x;
        // Force grows linearly over the transmission length after the unbonded length; for
        // example, l_p = 600 mm, l_u = 0 and l_x = 300 mm give P = 0.5 P_∞.
        var P = Expr.Step(SymbolDef.Natural("P").Indexed(index), Expr.Min(Expr.Max(unbondedX / l_p, 0), 1) * P_inf, "Prestressing force at the critical point", UnitConversion.Newtons) with {EurocodeRef = TransferClause};
        // Outside the transmission zone the force is constant, so the layer adds no shear term.
        if (layer.At(l_xMm).Rate <= 0) return (P, null);

        var shear = Expr.Step(SymbolDef.Natural("P_x").Indexed(index), P_inf / l_p, "Prestress transfer rate", UnitConversion.NewtonsPerMillimetre_to_kNPerMetre) with {EurocodeRef = TransferClause};
        return (P, shear);
    }

    private sealed class StressField
    {
        private readonly ShearLevelProfile _profile;
        /// <summary>
        /// Section constants in millimetres and newtons, cached so the level scan does not
        /// recompute them.
        /// </summary>
        private readonly double _y_c, _I, _A, _N, _f_ctd, _negligibleFirstMoment;
        private readonly Func<Length, Torque?>? _momentFromMemberEnd;

        public StressField(
            ShearLevelProfile profile,
            SectionShearGeometry geom,
            ShearCalculationOptions options,
            HollowCoreWebShearReading.General reading,
            double f_ctd)
        {
            _profile = profile;
            _y_c = profile.CentroidLevelMm;
            _I = geom.I.MillimetersToTheFourth;
            _A = profile.AreaAboveMm2(profile.BottomMm);
            _N = options.AppliedAxialForce?.Newtons ?? 0;
            SectionMoment = options.AppliedMoments?.Along(geom.Axis).NewtonMillimeters ?? 0;
            _momentFromMemberEnd = reading.MomentFromMemberEnd;
            _f_ctd = f_ctd;
            // A relative threshold below which the first moment is treated as zero, scaled from
            // its value at the centroid with a floor of 1 mm³.
            _negligibleFirstMoment = 1e-9 * Math.Max(profile.FirstMomentAboveMm3(_y_c), 1);
            // Each layer keeps its list index, which pairs it with the matching transfer layer.
            Layers = [.. reading.Layers.Select((layer, i) =>
                LayerTransfer.Of(layer, options.TransferPosition, i))];
        }

        public IReadOnlyList<LayerTransfer> Layers { get; }
        public double SectionMoment { get; }

        /// <summary>The bending moment at a distance, or over the section when it is fully transferred.</summary>
        public double MomentAt(FailurePath path, double distanceMm) => path is FailurePath.AlongTheLine
            ? _momentFromMemberEnd?.Invoke(Length.FromMillimeters(distanceMm))?.NewtonMillimeters ?? SectionMoment
            : SectionMoment;

        /// <summary>The critical point: where the resistance falls lowest along the failure path.</summary>
        public double Governing(FailurePath path)
        {
            // If every level gives infinite resistance, the centroid is returned.
            var critical = _y_c;
            var best = double.PositiveInfinity;
            var bestY = critical;

            void Consider(double y)
            {
                var distance = path.DistanceAt(y);
                var value = ResistanceAt(y, distance, MomentAt(path, distance));
                // The comparison is strict, so the first level found keeps a tie, and scan points
                // come before strip bottoms.
                if (value < best)
                {
                    best = value;
                    bestY = y;
                }
            }

            // Scans in 0.5 mm steps strictly between the bottom and top faces, where the
            // resistance is finite.
            for (var y = _profile.BottomMm + ScanStepMm; y < _profile.TopMm; y += ScanStepMm)
                Consider(y);
            // Strip bottoms are added because the web width and section properties change there,
            // and a minimum can sit exactly at such a level.
            foreach (var strip in _profile.Strips)
                Consider(strip.Low);
            return bestY;
        }

        private double ResistanceAt(double y, double l_x, double moment)
        {
            var b_w = _profile.NarrowerWidthAtMm(y);
            var s_c = _profile.FirstMomentAboveMm3(y);
            // A horizontal failure line at the centroid: no shearing area, no resistance.
            if (b_w <= 0 || s_c <= _negligibleFirstMoment) return double.PositiveInfinity;

            var a_c = _profile.AreaAboveMm2(y);
            var sigma = StressAt(y, l_x, moment);
            var other = 0.0;
            foreach (var transfer in Layers)
            {
                var (force, shear) = transfer.At(l_x);
                // The shear from prestress transfer at this level; the layer force from At is not
                // used here, only its rate.
                other += (a_c / _A - s_c * (_y_c - transfer.LevelMm) / _I + (y <= transfer.LevelMm ? -1 : 0))
                         * shear;
            }
            // The general expression V = I·b_w/S_c·(√(f_ctd² + σ·f_ctd) − τ), with the root term
            // floored at zero and no clamp on the result.
            return _I * b_w / s_c * (Math.Sqrt(Math.Max(_f_ctd * _f_ctd + sigma * _f_ctd, 0)) - other / b_w);
        }

        public double StressAt(double y, double l_x, double moment)
        {
            // Axial tension and moment reduce the compression-positive stress, and each layer then
            // adds its force's direct and eccentric parts.
            var sigma = -_N / _A - moment * (_y_c - y) / _I;
            foreach (var transfer in Layers) sigma += (1 / _A + (_y_c - y) * (_y_c - transfer.LevelMm) / _I) * transfer.At(l_x).Stress;
            return sigma;
        }
    }

    /// <summary>One tendon layer of a general plank, with the length before which it has no prestress.</summary>
    /// <param name="UnbondedMm">The distance <c>l_u</c> from the favourable member end.</param>
    private sealed record LayerTransfer(int Index, GeneralTendonLayer Layer, StrandLayerTransfer? Transfer, double UnbondedMm)
    {
        public double LevelMm => Layer.Level.Millimeters;

        public static LayerTransfer Of(GeneralTendonLayer layer, PretensionedTransferPosition? position, int index)
        {
            // With no transfer position the layer has no unbonded length and no transfer data, so
            // At returns its full force.
            if (position is null) return new LayerTransfer(index, layer, null, 0);

            var transfer = position.Layers[index];
            // A layer bonded from a face starts transferring at the stated distance minus its
            // bonded length; for example, 800 − 500 gives l_u = 300 mm.
            var unbonded = transfer.Start switch
            {
                TransferStart.MemberEnd => 0.0,
                TransferStart.BondedFace bonded => position.DistanceFromMemberEnd.Millimeters - bonded.BondedLength.Millimeters
            };
            return new LayerTransfer(index, layer, transfer, unbonded);
        }

        /// <summary>The force and its rate along the member per unit of distance from the favourable end.</summary>
        public (double Stress, double Rate) At(double l_x)
        {
            var final = Layer.FinalForce.Newtons;
            // An infinite distance marks the fully transmitted path.
            if (Transfer is null || double.IsPositiveInfinity(l_x)) return (final, 0);

            var l_p = Transfer.UpperTransmissionLength.Value.Millimeters;
            var x = l_x - UnbondedMm;
            // For example, final force 100 kN, l_p = 500 mm, l_u = 100 mm and l_x = 350 mm give x
            // = 250 mm, a force of 50 kN and a rate of 0.2 kN/mm; the rate is zero outside the
            // zone.
            return x <= 0 ? (0, 0) : x >= l_p ? (final, 0) : (x / l_p * final, final / l_p);
        }
    }

    private abstract record FailurePath
    {
        /// <summary>
        /// The private constructor limits the subtypes to the three nested records, which the path
        /// switches rely on.
        /// </summary>
        private FailurePath()
        {
        }

        public abstract double DistanceAt(double levelMm);

        /// <summary>The critical point's distance from every prestress load's end: past it, the prestress there is full.</summary>
        public sealed record FullyTransmitted : FailurePath
        {
            public override double DistanceAt(double levelMm) => double.PositiveInfinity;
        }

        /// <summary>The same point for every level, as stated in the project.</summary>
        public sealed record AtTheSection(double DistanceMm) : FailurePath
        {
            public override double DistanceAt(double levelMm) => DistanceMm;
        }

        /// <summary>The distance grows with the level, measured from the favourable member end.</summary>
        public sealed record AlongTheLine(double EdgeMm, double BottomMm) : FailurePath
        {
            /// <summary>
            /// The distance runs from the support edge at the bottom face and grows along the 35°
            /// line, for example by 1.428 mm for each millimetre of rise.
            /// </summary>
            public override double DistanceAt(double levelMm) => EdgeMm + (levelMm - BottomMm) * RunPerRise;
        }
    }
}
