using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    private sealed partial class Walker
    {
        /// <summary>
        /// Builds the rows for one bar layer: its depth, its area, its strain, its stress and its
        /// force. Along the way it checks the stated strain and force against the analysis values.
        /// It returns false when the law has no Eurocode 2 parameters, when a check fails, or when
        /// the stress is withheld. On success it appends the force row to _forces.
        /// </summary>
        private bool AddBarLayer(
            FailureStateWalk.StrainPlane plane, List<UltimateBarTerm> layer, int? index, FailureStateWalk.RectangleZone? zone)
        {
            // The first term stands for the whole layer: its material, depth and strain are read
            // from it alone, so the layer must not be empty.
            var first = layer[0];
            // The pattern only matches a profile with non-null Eurocode 2 parameters, and it binds
            // both the law and those parameters for the grade lookup.
            if (first.Bar.Material.StressStrainProfile is not { Eurocode2: { } ec2 } law)
                return false;

            var tag = Tag("s", index);
            var depth = Reg(Expr.Var("d_" + tag, first.DepthFromCompressionFace, LengthUnit.Millimeter) with
            {
                Label = "bar layer depth",
                Annotation = CornerNote(layer),
                Explanation = CornerSeat(layer),
            });
            // Per-metre output always states the layer's total area; otherwise LayerArea may
            // factor the area into a count times one bar's area.
            var area = units.IsPerMetre
                ? LayerTotal("s", index, [.. layer.Select(t => t.Bar.Area)])
                : LayerArea("s", index, [.. layer.Select(t => t.Bar.Area)], layers.BarsShareASize(units));
            // Turns the stated force into a tension-positive one for the check below: a tension
            // strain such as −0.002 gives +1, and a compression strain gives −1.
            var sign = first.CompressionPositiveStrain < 0 ? 1.0 : -1.0;

            // On the governing layer the strain is the plane's limit itself; every other layer's is stated from the plane.
            var governing = ReferenceEquals(layer, plane.GoverningLayer);
            // A negative compression-positive strain is tension; a strain of exactly zero is
            // treated as compression.
            var tension = first.CompressionPositiveStrain < 0;
            Expr epsilon = governing ? plane.Limit : Reg(Expr.Step(
                "ε_" + tag, plane.At(depth, tension),
                FailureStateWalkCopy.Layered(tension ? "Bar strain" : "Bar strain in compression", index),
                UnitConversion.PermilleIdentity, 2) with { EurocodeRef = "EC2 6.1(2)" });

            // The analysis strain is held as a plain ratio, so it is scaled to permille to match
            // the stated rows: −0.0025 becomes 2.5.
            var magnitude = Math.Abs(first.CompressionPositiveStrain) * 1000.0;
            // The stated strain is a magnitude, so it is compared with the absolute analysis
            // strain, within StrainAgreementRel relatively or 1e-9 absolutely.
            if (!FailureStateWalk.Agrees(epsilon.Evaluate(), magnitude, StrainAgreementRel, 1e-09)) return Mismatch("bar strain", tag);
            // The governing layer's strain is the plane's own limit, so only the strains derived
            // from the plane are collected here.
            if (!governing) _planeStrains.Add(epsilon);

            // BarGradeOf caches the grade, so layers of the same grade share one set of grade
            // rows.
            var stress = BarStress(BarGradeOf(law, ec2), law, tension, epsilon, magnitude, tag, index);
            if (stress is null) return false;
            // The check compares sign × area × stress with the sum of the layer's tension-positive
            // analysis forces, within ForceAgreementRel or 1 N absolutely. For example, a
            // compressed layer of 400 mm² at 435 MPa gives −174000, which must match a negative
            // analysis sum.
            if (!FailureStateWalk.Agrees(sign * area.Evaluate() * stress.Value.Evaluate(),
                    layer.Sum(t => t.TensionPositiveForce.Newtons), ForceAgreementRel, 1d))
                return Mismatch("bar force", tag);

            // A bar inside the rectangular stress block occupies concrete that C already counts as
            // stressed, so the block stress over the bar's area is added back.
            var displacing = zone is not null && zone.Holds(first.DepthFromCompressionFace);
            // The force is stated tension-positive. In tension it is A(σ + block) inside the zone
            // and Aσ outside it. In compression it is A(block − σ) inside the zone and −Aσ outside
            // it.
            var force = displacing
                ? tension ? area * (stress.Value + zone!.BlockStress) : area * (zone!.BlockStress - stress.Value)
                : tension ? area * stress.Value : -(area * stress.Value);
            var forceRow = Reg(Expr.Step(
                "F_" + tag, force, FailureStateWalkCopy.Layered("Bar force", index), units.Force) with
            {
                Annotation = FailureStateWalkCopy.Joined(stress.ForceNote,
                    displacing ? "Adds back the concrete the steel displaces, which $C$ counts." : null),
            });
            // Each force is kept together with its depth.
            _forces.Add((forceRow, depth));
            return true;
        }

        /// A note for a layer of corner bars seated in the link's bend; null for any other layer.
        private string? CornerNote(List<UltimateBarTerm> layer) => layers.CornersBesideTheirRow.Contains(layer)
            ? "Corner bars, seated in the link's bend: further from the nearest face than the row's middle bars."
            : null;

        /// <summary>
        /// Shares CornerNote's condition and supplies the corner layer's explanation.
        /// </summary>
        private string? CornerSeat(List<UltimateBarTerm> layer) => layers.CornersBesideTheirRow.Contains(layer)
            ? "Tangent to the inner arc of the link's mandrel (EC2 8.3(2))."
            : null;

        /// One layer's area: a size shared by the steel's layers times the count, the count times one member's area
        /// where every member has the one area, or else the members' total.
        private Expr LayerArea(string steel, int? index, IReadOnlyList<Area> members, bool sizeShared)
        {
            // The numeric check of each member's area is made against the first member's area.
            var tag = Tag(steel, index);
            var one = members[0].SquareMillimeters;
            if (sizeShared)
            {
                // Only the first call for each steel kind registers the one-member area; every
                // later layer of that kind reuses that same row.
                if (!_sharedSizes.TryGetValue(steel, out var bearer))
                    _sharedSizes[steel] = bearer = Reg(Expr.Var(
                        SymbolDef.Natural("A").WithSubscriptSuffix(OneMember(steel)),
                        one, units.AreaLabel) with
                    {
                        Label = steel == "s" ? "area of one bar" : "area of one strand",
                    });
                // A single member is stated as the shared area itself; two or more are stated as n
                // × A.
                return members.Count == 1 ? bearer : Count(tag, members.Count) * bearer;
            }
            // When any member's area differs from the first by more than 1e-6 relatively, the
            // total is stated instead of a product. For example, three equal bars become n × A,
            // while bars of mixed sizes become ΣA.
            return members.Count == 1 || !members.All(m => FailureStateWalk.Agrees(m.SquareMillimeters, one, 1e-06, 0d))
                ? LayerTotal(steel, index, members)
                : Count(tag, members.Count) * Reg(Expr.Var(
                    SymbolDef.Natural("A").WithSubscriptSuffix(Tag(OneMember(steel), index)),
                    one, PerMetreUnits.Total.AreaLabel) with
                { Label = steel == "s" ? "area of one bar" : "area of one strand" });
        }

        /// <summary>
        /// Bars take the suffix "s,bar", so that one bar's area does not share the layer area's "s"
        /// symbol; other steels keep their own tag.
        /// </summary>
        private static string OneMember(string steel) =>
            steel == "s" ? "s,bar" : steel;
        /// <summary>
        /// Sums the member areas in square millimetres.
        /// </summary>
        private Var LayerTotal(string steel, int? index, IReadOnlyList<Area> members) => Reg(Expr.Var(
            SymbolDef.Natural("A").WithSubscriptSuffix(Tag(steel, index)),
            members.Sum(m => m.SquareMillimeters), units.AreaLabel) with
        {
            Label = steel == "s" ? "bar layer area" : "strand layer area",
        });

        /// <summary>
        /// The label is chosen by whether the tag starts with 's'. Zero decimals make the count
        /// print as a whole number.
        /// </summary>
        private Var Count(string tag, int count) => Reg(Expr.Var(
            SymbolDef.Natural("n").WithSubscriptSuffix(tag), count) with
        {
            Label = tag.StartsWith('s') ? "number of bars" : "number of strands",
            MandatoryDecimals = 0,
            OptionalDecimals = 0,
        });

        /// A layer's stress at its strain on an elastic perfectly plastic or an inclined-hardening law; none, with a
        /// warning, past the hardening branch's strain limit or on any other law.
        private LayerStress? BarStress(
            FailureStateWalk.Walker.BarGrade grade, SteelStressStrainProfile law, bool tension, Expr strain, double magnitude,
            string tag, int? index)
        {
            // The strength and the yield strain depend on the direction, so tension and
            // compression may read different grade values.
            var strength = grade.Strength(tension);
            var yieldStrain = grade.YieldStrain(tension);
            // This is evaluated in permille so that it compares directly with magnitude.
            var yieldMagnitude = yieldStrain.Evaluate();
            // For an elastic perfectly plastic law, a strain at or past yield gives the strength,
            // and a lower one gives Es × ε. For an inclined-hardening law, a strain up to yield is
            // elastic, and one up to the branch's strain limit (scaled to permille, or within the
            // tolerance) lies on the hardening branch. A hardening strain past that limit, or any
            // other law, is withheld.
            return law switch
            {
                SteelElasticPlastic when magnitude >= yieldMagnitude =>
                    new FailureStateWalk.LayerStress(strength,
                        FailureStateWalkCopy.Yielded(Limit(yieldStrain))),
                SteelElasticPlastic =>
                    new FailureStateWalk.LayerStress(
                        ElasticBarStress(grade, strain, yieldStrain, tag, index), null),
                SteelInclinedHardening when magnitude <= yieldMagnitude =>
                    new FailureStateWalk.LayerStress(
                        ElasticBarStress(grade, strain, yieldStrain, tag, index), null),
                SteelInclinedHardening hardening when magnitude <= hardening.Branch.StrainLimit * 1000
                        || FailureStateWalk.Agrees(magnitude, hardening.Branch.StrainLimit * 1000, StrainAgreementRel, 0d) =>
                    HardeningBarStress(grade, hardening, tension, strain, tag, index),
                SteelInclinedHardening =>
                    Withheld(tag, "past the strain limit the plane was pivoted on"),
                _ => Withheld(tag, "on the " + law.GetType().Name + " law, which the walk does not state"),
            };
        }

        /// Logs why a layer's stress is not stated and returns none.
        private LayerStress? Withheld(string tag, string why)
        {
            // With no log, nothing is recorded, but none is still returned and the caller gives up
            // on the layer.
            log?.Warning("Failure-state walk: layer {Tag} is {Why}; the walk is withheld.", tag, why);
            return null;
        }

        /// <summary>
        /// Elastic stress is stated as Es times the layer's strain row, annotated with the yield
        /// strain it stays below.
        /// </summary>
        private StepExpr ElasticBarStress(Walker.BarGrade grade, Expr strain, StepExpr yieldStrain, string tag, int? index) => Reg(
            Expr.Step(
                SymbolDef.Natural("σ").WithSubscriptSuffix(tag), grade.Es * strain,
                FailureStateWalkCopy.Layered("Bar stress", index), UnitConversion.Megapascals) with
            {
                Annotation = FailureStateWalkCopy.Elastic(Limit(yieldStrain)),
            });

        /// <summary>
        /// States the stress on the hardening branch as the yield strength plus a linear rise,
        /// driven by the strain's share of the span from yield to the end strain.
        /// </summary>
        private LayerStress HardeningBarStress(
            Walker.BarGrade grade, SteelInclinedHardening hardening, bool tension, Expr strain, string tag, int? index)
        {
            var strength = grade.Strength(tension);
            var yieldStrain = grade.YieldStrain(tension);
            // The K line uses the hardening ratio and the ultimate strain, while a tabulated end
            // uses its end stress ratio and the law's strain limit. For example, a ratio of 1.08,
            // a strength of 500 and a strain halfway along the span give an extension of 0.08 ×
            // 500 × 0.5 = 20, so a stress of 520.
            Expr extension = hardening.Branch switch
            {
                // On the line, σ = f_y(t) + (ε_s − ε_y(t)) × (f_tk(t) − f_y(t)) / (ε_tk − ε_y(t)).
                InclinedTopBranch.OnTheKLine line => (grade.HardeningRatio(line) - 1d) * strength
                    * (strain - yieldStrain) / (grade.UltimateStrain(line) - yieldStrain),
                InclinedTopBranch.ToATabulatedEnd end => (grade.EndStressRatio(end) - 1d) * strength
                    * (strain - yieldStrain) / (grade.StrainLimit(hardening) - yieldStrain),
            };
            // At the yield strain the extension is zero, so the stress meets the plateau's
            // strength.
            return new FailureStateWalk.LayerStress(Reg(Expr.Step(
                SymbolDef.Natural("σ").WithSubscriptSuffix(tag), strength + extension,
                FailureStateWalkCopy.Layered("Bar stress", index), UnitConversion.Megapascals) with
            {
                EurocodeRef = "EC2 3.2.7(2)",
            }), null);
        }

        /// The bar grade of a law, made once per grade.
        private Walker.BarGrade BarGradeOf(SteelStressStrainProfile law, SteelEurocode2Params ec2)
        {
            // The cache is keyed by the grade rather than the law, so distinct laws that map to
            // one grade share a BarGrade.
            var grade = layers.Grades[FailureStateWalk.LawKey(law)];
            if (!_barGrades.TryGetValue(grade, out var barGrade))
                _barGrades[grade] = barGrade = new Walker.BarGrade(this, grade, ec2);
            return barGrade;
        }

        /// The strand grade of a design curve, made once per grade.
        private Walker.StrandGrade StrandGradeOf(StrandDesignCurve curve)
        {
            // The grades are looked up by the curve's parameters, and each grade builds one
            // StrandGrade.
            var grade = layers.Grades[curve.Parameters];
            if (!_strandGrades.TryGetValue(grade, out var strandGrade))
                _strandGrades[grade] = strandGrade = new Walker.StrandGrade(this, grade, curve);
            return strandGrade;
        }

        /// <summary>
        /// States one bonded strand layer the way AddBarLayer states a bar layer, but a strand's
        /// force is always stated tension-positive, so there is no sign factor and no compression
        /// branch.
        /// </summary>
        private bool AddBondedLayer(
            FailureStateWalk.StrainPlane plane, FailureStateWalk.StrandLayer.Bonded layer, int? index, FailureStateWalk.RectangleZone? zone)
        {
            // The first term's material stands for the whole layer.
            var law = layer.Terms[0].Strand.Material.StressStrainProfile;
            var curve = FailureStateWalk.Curve(law);
            if (curve is null)
                return false;

            // The grade is resolved before any rows are made, so the strain and stress share one
            // StrandGrade.
            var grade = StrandGradeOf(curve);
            var tag = Tag("p", index);
            var depth = StrandDepth(tag, layer.Depth);
            var area = StrandArea(layer, index);
            var strain = BondedStrain(plane, layer, grade, depth, tag, index);
            if (strain is null) return false;

            // The law is passed on only when it is an AnchorageCappedStrandProfile; otherwise null
            // is passed.
            var stress = StrandStress(grade, law as AnchorageCappedStrandProfile, curve, strain, tag, index);
            if (stress is null) return false;
            if (!FailureStateWalk.Agrees(area.Evaluate() * stress.Value.Evaluate(),
                    layer.Terms.Sum(t => t.TensionPositiveForce.Newtons), ForceAgreementRel, 1d))
                return Mismatch("strand force", tag);

            // As for bars, a strand inside the stress block adds back the displaced concrete's
            // block stress over its area.
            var displacing = zone is not null && zone.Holds(layer.Depth);
            var forceRow = Reg(Expr.Step(
                "F_" + tag, displacing ? area * (stress.Value + zone!.BlockStress) : area * stress.Value,
                FailureStateWalkCopy.Layered("Strand force", index), units.Force) with
            {
                Annotation = FailureStateWalkCopy.Joined(stress.ForceNote,
                    displacing ? "Adds back the concrete the steel displaces, which $C$ counts." : null),
            });
            _forces.Add((forceRow, depth));
            return true;
        }

        /// A bonded layer's total strain: the plane's strain at its depth, plus the prestrain, plus the decompression
        /// term, each shared between the layers where the section says so; none when it disagrees with the analysis.
        private StepExpr? BondedStrain(
            FailureStateWalk.StrainPlane plane, FailureStateWalk.StrandLayer.Bonded layer, Walker.StrandGrade grade,
            Var depth, string tag, int? index)
        {
            // The analysis strains used for the checks come from the first term only.
            var term = layer.Terms[0];
            StepExpr planeStrain;
            if (!layers.StrandsShareADepth) planeStrain = PlaneStrain(plane, depth, tag, index);
            else
            {
                // When strands share a depth, a single plane strain, stated once under the plain
                // "p" tag, is reused by every later bonded layer.
                planeStrain = _strandPlaneStrain ??= PlaneStrain(plane, depth, "p", null);
            }
            var prestress = PrestressOf(layer, index);
            StepExpr prestrain;
            // Prestrain and decompression follow the same pattern: either one shared row cached on
            // the walker, or one row per layer.
            if (!layers.StrandsShareAPrestrain) prestrain = Prestrain(prestress, grade, index);
            else
            {
                prestrain = _prestrain ??= Prestrain(prestress, grade, null);
            }
            Expr relative;
            if (!layers.StrandsShareADecompressionStrain) relative = Decompression(layer, index);
            else
            {
                relative = _decompression ??= Decompression(layer, null);
            }
            // The total is the sum of the plane, prestrain and decompression terms, in permille
            // with two decimals.
            var row = Reg(Expr.Step(
                SymbolDef.Natural("ε").WithSubscriptSuffix(tag),
                planeStrain + prestrain + relative,
                FailureStateWalkCopy.Layered("Strand strain", index), UnitConversion.PermilleIdentity, 2) with
            {
                EurocodeRef = "EC2 6.1(2)",
            });
            // The plane strain must match the negated analysis plane strain. The total must match
            // the negated analysis total shifted by the stated decompression minus its recorded
            // value in _decompressionData, so a rounded decompression row does not fail the check.
            if (!FailureStateWalk.Agrees(planeStrain.Evaluate(), -term.CompressionPositivePlaneStrain * 1000, StrainAgreementRel, 1e-09) ||
                !FailureStateWalk.Agrees(row.Evaluate(),
                    -term.CompressionPositiveTotalStrain * 1000 + relative.Evaluate() - _decompressionData[relative], StrainAgreementRel, 1e-09))
            {
                // Mismatch's result is discarded; null tells the caller to stop.
                Mismatch("strand strain", tag);
                return null;
            }
            // The comparison is by reference, so a shared plane strain that every layer returns is
            // collected only once.
            if (!_planeStrains.Contains(planeStrain, ReferenceEqualityComparer.Instance))
                _planeStrains.Add(planeStrain);
            _strandStrains.Add(row);
            return row;
        }

        /// <summary>
        /// A shared depth is registered once as d_p, while a per-layer depth is registered on each
        /// call.
        /// </summary>
        private Var StrandDepth(string tag, Length depth) =>
            layers.StrandsShareADepth
                ? _strandDepth ??= Reg(Expr.Var("d_p", depth, LengthUnit.Millimeter) with { Label = "tendon depth" })
                : Reg(Expr.Var(SymbolDef.Natural("d").WithSubscriptSuffix(tag), depth, LengthUnit.Millimeter) with
                { Label = "strand layer depth" });

        /// A plane's strain at a depth, named for the layer the walk states it at.
        private StepExpr PlaneStrain(FailureStateWalk.StrainPlane plane, Var d, string tag, int? index) => Reg(
            Expr.Step(
                SymbolDef.Natural("Δε").WithSubscriptSuffix(tag), plane.At(d, true),
                FailureStateWalkCopy.Layered("Strand strain from the plane", index), UnitConversion.PermilleIdentity, 2) with
            {
                EurocodeRef = "EC2 6.1(2)",
            });

        /// A strand layer's area, made once per layer.
        private Expr StrandArea(FailureStateWalk.StrandLayer.Bonded layer, int? index) => _strandAreas.TryGetValue(layer, out var one)
                ? one
                : _strandAreas[layer] = LayerArea(
                    "p", index, [.. layer.Terms.Select(t => t.Strand.Area)], layers.StrandsShareASize(units));

        /// A layer's prestress: one shared by all layers where the section says so, else one per layer.
        private Var PrestressOf(FailureStateWalk.StrandLayer.Bonded layer, int? index)
        {
            // The shared prestress is built from the first layer that asks for it, with no index;
            // the others reuse it.
            if (layers.StrandsShareAPrestress)
                return _prestress ??= Prestress(layer.Terms[0], null);

            if (!_prestresses.TryGetValue(layer, out var prestress))
                _prestresses[layer] = prestress = Prestress(layer.Terms[0], index);
            return prestress;
        }
    }
}
