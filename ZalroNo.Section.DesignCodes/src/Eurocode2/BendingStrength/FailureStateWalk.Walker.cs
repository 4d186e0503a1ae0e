/*
 * Builds the step-by-step argument for a section's bending resistance at the ultimate state the
 * solver already found, and withholds the argument when the steps cannot reproduce that state. Run
 * creates a Walker, and its Build picks the strain plane from the solve's pivot. Build then adds
 * steps for each bar and strand layer, derives the concrete force and its position, and hands
 * everything to Close, which orders the steps and sums the moment. The Walker's lists and
 * dictionaries fill up during Build, so each instance serves one Build. Run builds a second
 * instance, with the conflicting symbols tagged, when the first records conflicts only between
 * grades.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;

using Serilog;

using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    private sealed partial class Walker
    {
        private readonly ConcreteSection section;
        private readonly UltimateStateTerms terms;
        private readonly UltimateConcreteTerm concrete;
        private readonly SymbolDef momentSymbol;
        private readonly PerMetreUnits units;
        private readonly FinalPrestressLosses losses;
        private readonly ILogger? log;
        private readonly Layers layers;
        /// <summary>
        /// Symbol names to tag during this walk. Run passes an empty set on the first pass and the
        /// first pass's conflicting symbols on the second.
        /// </summary>
        private readonly IReadOnlySet<string> tagged;

        private readonly Var _x;
        private readonly Var _epsilonCu;
        private readonly Dictionary<string, (double Value, Grade Owner)> _symbols = new();
        /// <summary>
        /// Read by Run after Build. If empty, the walk is kept. If any entry is not between grades,
        /// the walk is withheld at once. Otherwise a tagged second walk is tried.
        /// </summary>
        private readonly List<Conflict> _conflicts = [];
        private readonly List<Expr> _limits = [];
        private readonly List<Expr> _planeStrains = [];
        private readonly List<Expr> _strandStrains = [];
        /// <summary>
        /// Each steel force paired with the variable that Close subtracts A_C from to get its lever
        /// arm. The count decides whether C carries the balance note (one force) or a Σ F step is
        /// added (several).
        /// </summary>
        private readonly List<(StepExpr force, Var rewrite)> _forces = [];
        private readonly Dictionary<Grade, BarGrade> _barGrades = new();
        private readonly Dictionary<Grade, StrandGrade> _strandGrades = new();
        private readonly Dictionary<string, Var> _sharedSizes = new();
        private Var? _strandDepth;
        private StepExpr? _strandPlaneStrain;
        private Var? _prestress;
        private StepExpr? _prestrain;
        private Expr? _decompression;
        private bool _decompressionNoted;
        private bool _prestressNoted;
        /// <summary>
        /// Keyed by instance rather than by value equality, so two layers that compare equal still
        /// get separate entries.
        /// </summary>
        private readonly Dictionary<StrandLayer.Bonded, Expr> _strandAreas = new(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<StrandLayer.Bonded, Var> _prestresses = new(ReferenceEqualityComparer.Instance);
        private (bool Found, StepExpr Step) _prestressForce;
        private (bool Found, NetSection? Section) _netSection;
        /// <summary>
        /// Also keyed by reference, so structurally equal expressions keep separate values.
        /// </summary>
        private readonly Dictionary<Expr, double> _decompressionData = new(ReferenceEqualityComparer.Instance);

        public Walker(
            ConcreteSection section,
            UltimateStateTerms terms,
            UltimateConcreteTerm concrete,
            SymbolDef momentSymbol,
            PerMetreUnits units,
            FinalPrestressLosses losses,
            ILogger? log,
            Layers layers,
            IReadOnlySet<string> tagged)
        {
            this.section = section;
            this.terms = terms;
            this.concrete = concrete;
            this.momentSymbol = momentSymbol;
            this.units = units;
            this.losses = losses;
            this.log = log;
            this.layers = layers;
            this.tagged = tagged;

            // The value is the solver's neutral axis depth; the walk shows it rather than
            // recomputing it.
            _x = Expr.Var("x", terms.DepthNA, LengthUnit.Meter) with
            {
                Label = "neutral axis depth",
                Annotation = "Found numerically: the depth at which the concrete force equals the steel forces."
            };

            // Only the ConcreteCrushing pivot gets the "reached" note. Both other pivots are
            // described as the strain not being reached.
            _epsilonCu = Expr.Strain(UltimateStrainSymbol(section), terms.UltimateStrain) with
            {
                Label = "ultimate concrete strain",
                AlwaysShowUnit = true,
                Annotation = terms.Pivot is UltimatePivot.ConcreteCrushing
                    ? "Reached at the compression face: the concrete crushes."
                    : "Not reached: the bars reach their strain limit first."
            };
        }

        /// <summary>
        /// Builds the walk for the solved state. If the first walk records conflicting values, a second walk is built
        /// with the conflicting symbols tagged; any conflict left withholds the walk.
        /// </summary>
        public static Walk? Run(
            ConcreteSection section,
            UltimateStateTerms terms,
            UltimateConcreteTerm concrete,
            SymbolDef momentSymbol,
            PerMetreUnits units,
            FinalPrestressLosses losses,
            IReadOnlySet<System.Guid> barsInTheLinksBend,
            ILogger? log)
        {
            // Layers are grouped once, using the extreme fibre in the section's axes rotated by
            // Theta. The same grouping is reused by the second walker, so both walks see identical
            // layers.
            var layers = Layers.Of(terms,
                ConcreteSection.CalculateExtremeFibre_Local(section.Points, terms.Theta).extreme.Y, barsInTheLinksBend);
            var walker = new Walker(section, terms, concrete, momentSymbol, units, losses, log, layers, new HashSet<string>());

            var walk = walker.Build();

            if (walk is null) return null;
            // A walk without conflicts is returned as built.
            if (walker._conflicts.Count == 0) return walk;

            // Only conflicts between grades are retried. Any other conflict ends the walk at once,
            // because tagging would not separate those values.
            var refined = walker._conflicts.Find(c => !c.BetweenGrades);

            if (refined is not null) return Withhold(refined, log);

            // The fresh walker starts with empty step lists, so nothing from the first walk leaks
            // into the second.
            var seed = new Walker(section, terms, concrete, momentSymbol, units, losses, log, layers,
                walker._conflicts.Select(c => c.Symbol).ToHashSet());

            var withheld = seed.Build();

            if (withheld is null) return null;

            // Even with the tagged symbols, a remaining conflict still withholds the walk. The
            // first remaining conflict is the one logged.
            return seed._conflicts is [{ } conflict, ..] ? Withhold(conflict, log) : withheld;
        }

        /// <summary>
        /// The walk, withheld: a warning naming the symbol and its two values, and nothing.
        /// </summary>
        private static Walk? Withhold(Conflict conflict, ILogger? log)
        {
            log?.Warning(
                "Failure-state walk: {Symbol} takes two values ({First}, {Second}); the walk is withheld.",
                conflict.Symbol, conflict.First, conflict.Second);

            return null;
        }

        /// <summary>
        /// The argument from binding to bound strain. Null when no strain plane is found or no layer contributes a
        /// force.
        /// </summary>
        private Walk? Build()
        {
            Reg(_x);
            Reg(_epsilonCu);

            if (StrainPlaneOf(terms.Pivot) is not { } plane) return null;

            // Each hole holds a bar's or a bonded strand's depth and area. Unbonded strands are
            // left out, so they do not affect the concrete zone.
            var heads = terms.Bars.Select(t => new Hole(t.DepthFromCompressionFace, t.Bar.Area))
                .Concat(terms.BondedStrands.Select(t => new Hole(t.DepthFromCompressionFace, t.Strand.Area))).ToList();
            var zone = Rectangle(heads);

            // Bars are added before strands, which fixes the order of the force steps and of the
            // terms in the moment sum. A section whose layers yield no force produces no walk.
            if (!AddBarLayers(plane, zone) || !AddStrandLayers(plane, zone) || _forces.Count == 0)
                return null;

            // With a single force there is no Σ F step in Close, so the balance note goes on C
            // instead.
            var binding = _forces.Count == 1 ? "Equals the steel force: the forces balance at this $x$." : null;

            // Rectangle returns null when no rectangular zone fits. In that case the concrete
            // force is integrated over the strain plane.
            var (c, a_C) = zone is { } rectangle
                ? RectangularConcrete(rectangle, binding)
                : IntegratedConcrete(plane, binding);

            return Close(plane, c, a_C);
        }

        /// <summary>
        /// The strain plane fixed by the solve's pivot.
        /// </summary>
        private StrainPlane? StrainPlaneOf(UltimatePivot pivot)
        {
            // Each pivot type yields its own plane. Crushing and full compression use x with a
            // given face strain, while the steel pivot derives the face strain from a bar layer.
            return pivot switch
            {
                UltimatePivot.ConcreteCrushing            => new StrainPlane(_x, _epsilonCu, _x, _epsilonCu, null,
                                                                 new[] { _x, _epsilonCu }),
                UltimatePivot.FullyCompressed p           => CompressionPlane(p),
                UltimatePivot.ReinforcementStrainLimit p  => SteelPlane(p),
            };
        }

        /// <summary>
        /// The plane of a fully compressed section, fixed by its extreme concrete strain.
        /// </summary>
        private StrainPlane? CompressionPlane(UltimatePivot.FullyCompressed pivot)
        {
            // The solver's extreme fibre strain is shown as given and registered like the other
            // heads.
            var εUd = Expr.Strain("ε_c,max", pivot.ExtremeFibreStrain) with { Label = "extreme concrete strain" };
            Reg(εUd);

            return new StrainPlane(_x, εUd, _x, εUd, null, new[] { _x, εUd });
        }

        /// <summary>
        /// Finds the first bar layer whose first bar matches the solve's strain limit and depth. It
        /// then derives the concrete face strain from it by similar triangles and checks that value
        /// against the solver's.
        /// </summary>
        private StrainPlane? SteelPlane(UltimatePivot.ReinforcementStrainLimit pivot)
        {
            for (var i = 0; i < layers.Bars.Count; i++)
            {
                var group = layers.Bars[i];
                var term = group[0];

                // The strain limit must agree within the relative tolerance, and the depth within
                // 1e-6 m. Only inclined-hardening bars that have a Eurocode 2 profile can qualify.
                if (term.Bar.Material.StressStrainProfile is SteelInclinedHardening branch
                    && branch.Eurocode2 is { } profile
                    && Agrees(branch.Branch.StrainLimit, pivot.StrainLimit, StrainAgreementRel, 0d)
                    && Agrees(term.DepthFromCompressionFace.Meters, pivot.DepthFromCompressionFace.Meters, 0d, 1e-6))
                {
                    // The index suffix is used only when there are several bar layers, for example
                    // d_s2 for the second layer.
                    var tag = Tag("s", layers.Bars.Count == 1 ? null : i + 1);
                    var d_s = Reg(Expr.Var($"d_{tag}", term.DepthFromCompressionFace, LengthUnit.Meter) with
                    {
                        Label = "bar layer depth",
                        Annotation = CornerNote(group),
                        Explanation = CornerSeat(group),
                    });

                    var reached = BarGradeOf(branch, profile).StrainLimitReached(branch,
                        FailureStateWalkCopy.StrainLimitReached(d_s.ToSymbol()));
                    var gap = d_s - _x;
                    // The strain varies linearly from x to d_s. For example, with x = 0.1 m, d_s =
                    // 0.5 m and a limit of 20‰, the gap is 0.4 and ε_c = 20 × 0.1 / 0.4 = 5‰.
                    var plane = Reg(Expr.Step("ε_c", reached * _x / gap,
                        "Concrete strain at the compression face", UnitConversion.PermilleIdentity, 2) with { EurocodeRef = "EC2 6.1(2)" });

                    // The solver's strain is scaled by 1000 to compare with the per-mille step. A
                    // disagreement means the walk would not reproduce the solve, so no plane is
                    // returned.
                    if (!Agrees(plane.Evaluate(), pivot.ExtremeFibreStrain * 1000, StrainAgreementRel, 1e-9))
                    {
                        Mismatch("concrete strain", tag);
                        return null;
                    }

                    return new StrainPlane(_x, reached, gap, plane, group,
                        new Expr[] { _x, reached, plane, _epsilonCu });
                }
            }

            // Reached only when no layer matched both the limit and the depth.
            log?.Warning("Failure-state walk: no bar layer sits at the strain limit the solve pivoted on; the walk is withheld.");
            return null;
        }

        /// <summary>
        /// Adds each bar layer's steps; false as soon as one layer cannot be walked.
        /// </summary>
        private bool AddBarLayers(StrainPlane plane, RectangleZone? zone)
        {
            for (var i = 0; i < layers.Bars.Count; i++)
            {
                // As with the bar tags, numbering starts at 1 and is dropped for a single layer.
                int? suffix = layers.Bars.Count == 1 ? null : i + 1;
                if (!AddBarLayer(plane, layers.Bars[i], suffix, zone)) return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each strand layer's steps, bonded or unbonded; false as soon as one layer cannot be walked.
        /// </summary>
        private bool AddStrandLayers(StrainPlane plane, RectangleZone? zone)
        {
            for (var i = 0; i < layers.Strands.Count; i++)
            {
                int? suffix = layers.Strands.Count == 1 ? null : i + 1;

                // The walk stops at the first strand layer that fails. Layers already added stay
                // in the lists, but Build then returns null.
                var stepped = layers.Strands[i] switch
                {
                    StrandLayer.Bonded layer   => AddBondedLayer(plane, layer, suffix, zone),
                    StrandLayer.Unbonded layer => AddUnbondedLayer(layer, suffix),
                    _                          => throw new UnreachableException($"Unhandled strand layer '{layers.Strands[i].GetType().Name}'."),
                };

                if (!stepped) return false;
            }
            return true;
        }

        /// <summary>
        /// Orders the steps as plane heads, strand limits, bar limits, plane strains, strand
        /// strains, forces and then C. Σ F appears only for several forces, followed by A_C and the
        /// moment. Each force times the distance from its paired variable to A_C is summed. For
        /// example, 100 at 0.45 and 50 at 0.30 with A_C = 0.05 give 100 × 0.40 + 50 × 0.25 = 52.5.
        /// </summary>
        private Walk Close(StrainPlane plane, StepExpr c, StepExpr A_C)
        {
            var steps = new List<Expr>();
            steps.AddRange(plane.Heads);
            steps.AddRange(StrandLimits().Cast<Expr>());
            steps.AddRange(_limits);
            steps.AddRange(_planeStrains);
            steps.AddRange(_strandStrains);
            steps.AddRange(_forces.Select(f => (Expr)f.force));
            steps.Add(c);

            var shown = steps;

            // shown is the same list as steps, so these additions extend the step list directly.
            if (_forces.Count > 1)
                shown.Add(Reg(Expr.Step("Σ F", _forces.Select(f => (Expr)f.force).Aggregate((left, right) => left + right),
                    "Sum of the steel forces", units.ForceKn) with { Annotation = "Equals $C$: the forces balance at this $x$." }));

            shown.Add(A_C);

            var M = Reg(Expr.Step(momentSymbol, _forces
                .Select(f => f.force * (f.rewrite - A_C))
                .Aggregate((left, right) => left + right),
                "Moment resistance", units.MomentFromKnMm) with { EurocodeRef = "EC2 6.1" });

            shown.Add(M);
            return new Walk(shown, M);
        }

        /// <summary>
        /// The strand design limits the bonded branches settled on, one step per distinct limit.
        /// </summary>
        private List<Var> StrandLimits() =>
            _strandGrades.Values.GroupBy(grade => grade.EpsilonUd.ToSymbol())
                .Select(limit => limit.First().EpsilonUd with { Annotation = limit.Any(grade => grade.PastLimit)
                    ? "Passed by a strand: its design curve is flat past this strain."
                    : "Not reached by any strand." }).ToList();
    }
}
