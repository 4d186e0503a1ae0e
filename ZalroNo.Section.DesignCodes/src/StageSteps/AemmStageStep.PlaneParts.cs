using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using MathNet.Numerics.LinearAlgebra.Double;
using Serilog;
using Serilog.Context;
using UnitsNet;
using UnitsNet.Units;
using static MathNet.Numerics.Constants;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Per-stage age-adjusted effective modulus step for one cross-section.
/// </summary>
public sealed partial class AemmStageStep
{
    /// <summary>
    /// The strain plane split into its elastic, creep, shrinkage and relaxation parts.
    /// </summary>
    private sealed record PlaneParts(
        StrainPlane Elastic,
        StrainPlane Creep,
        StrainPlane Shrinkage,
        StrainPlane Relaxation)
    {
        /// <summary>
        /// Strain at height y_m, taken as total axial strain minus y times total curvature. For
        /// example, axial -0.0003 and curvature 0.001 1/m at y = 0.5 m give -0.0003 - 0.0005 =
        /// -0.0008.
        /// </summary>
        public double StrainAt(double y_m)
        {
            // OfType drops any null part, so a missing component adds neither axial strain nor
            // curvature.
            var parts = new[] { Elastic, Creep, Shrinkage, Relaxation }.OfType<StrainPlane>().ToArray();
            // y_m is in metres and curvature is read in inverse metres, so their product is a
            // plain strain.
            return parts.Sum(part => part.AxialStrain.Value) - y_m * parts.Sum(part => part.Curvature.Value.InverseMeters);
        }
    }

    /// <summary>
    /// The points at which a stage's cracking is checked.
    /// </summary>
    private sealed partial record CrackCheckPoint
    {
        public static CrackCheckPoint AfterSuddenStep { get; } = new("", "Share of the stage's moment at which the face cracks");
        public static CrackCheckPoint AtStageEnd { get; } = new(",t", "Share of the stage's moment at which the face cracks after creep, shrinkage and relaxation");
    }

    /// <summary>
    /// The stage's axial force and moments next to those of the previous stage, in N and Nmm.
    /// </summary>
    private sealed record LoadChange(
        double N_N,
        double PreviousN_N,
        double SelfWeight_Nmm,
        double PreviousSelfWeight_Nmm,
        double Earlier_Nmm,
        double PreviousAdded_Nmm,
        double New_Nmm,
        double EarlierTopping_Nmm,
        double PreviousTopping_Nmm,
        double NewTopping_Nmm)
    {
        public static LoadChange Of(StageStepInput input)
        {
            // There is no default arm, so any other InheritedStageState subtype throws
            // SwitchExpressionException. At transfer the previous force is zero and nothing is
            // committed.
            var (previousN_kN, committed) = input.Inherited switch
            {
                InheritedStageState.NoneAtTransfer => (0d, SustainedMoment.None),
                InheritedStageState.From from => (from.State.N_kN, from.State.Moment),
            };
            // Forces go from kN to N (x1000) and moments from kNm to Nmm (x1e6). For example, 2.5
            // kNm becomes 2.5e6 Nmm. Previous values come from the inherited state, current ones
            // from the input.
            return new LoadChange(
                N_N: input.N_kN * 1000d,
                PreviousN_N: previousN_kN * 1000d,
                SelfWeight_Nmm: input.Moment.SelfWeight_kNm * 1e6,
                PreviousSelfWeight_Nmm: committed.SelfWeight_kNm * 1e6,
                Earlier_Nmm: input.Moment.EarlierLoads_kNm * 1e6,
                PreviousAdded_Nmm: committed.AddedLoads_kNm * 1e6,
                New_Nmm: input.Moment.NewLoads_kNm * 1e6,
                EarlierTopping_Nmm: input.Moment.EarlierTopping_kNm * 1e6,
                PreviousTopping_Nmm: committed.Topping_kNm * 1e6,
                NewTopping_Nmm: input.Moment.NewTopping_kNm * 1e6);
        }
    }

    /// <summary>
    /// Whether a chain runs uncracked or cracked, with the tag and name it carries.
    /// </summary>
    private sealed record ChainKind(bool Clips, string Tag, string Name)
    {
        /// <summary>
        /// The uncracked chain does not clip and adds no tag to its labels.
        /// </summary>
        public static ChainKind Uncracked { get; } = new(false, "", "uncracked");
        /// <summary>
        /// The cracked chain clips and appends ",II" to its labels.
        /// </summary>
        public static ChainKind Cracked { get; } = new(true, ",II", "cracked");

        /// <summary>
        /// The same kind, tagged and named as running before the stage's new loads.
        /// </summary>
        public ChainKind BeforeNewLoads => this with { Tag = Tag + ",e", Name = Name + ", before the stage's new loads" };
    }

    /// <summary>
    /// One chain of states carried through the stage's steps: planes, tendon and rebar responses and concrete increments.
    /// </summary>
    private sealed partial class Chain
    {
        /// <summary>
        /// Increments and CrackedConcretes start empty so a chain built without From has no
        /// history.
        /// </summary>
        public Chain(ChainKind kind)
        {
            Kind = kind;
            Increments = [];
            CrackedConcretes = [];
        }

        public ChainKind Kind { get; }

        public PlaneParts? Plane { get; set; }

        /// <summary>
        /// The tendon responses, one per tendon layer.
        /// </summary>
        public required CalcValue<Pressure>[] Tendons { get; init; }

        /// <summary>Tendon responses at the start of the check span.</summary>
        public CalcValue<Pressure>[]? TendonsAtStart { get; set; }

        /// <summary>
        /// Rebar stresses in MPa, one per layer, seeded from the state's RebarStresses_MPa.
        /// </summary>
        public required double[] Rebar { get; init; }

        /// <summary>
        /// Stays a default ImmutableArray until set, and enumerating a default one throws, so check
        /// IsDefault before reading.
        /// </summary>
        public ImmutableArray<double> RebarAtStart { get; set; }

        /// <summary>
        /// The stresses of the later rebar, one array per layer.
        /// </summary>
        public required double[][] LaterRebar { get; init; }

        /// <summary>
        /// Same default rule as RebarAtStart, for the outer array.
        /// </summary>
        public ImmutableArray<ImmutableArray<double>> LaterRebarAtStart { get; set; }

        /// <summary>The concrete's stress increments, in creation order.</summary>
        public List<ConcreteStressIncrement> Increments { get; private init; }

        /// <summary>Opening values, one per concrete increment.</summary>
        public required double[] OpeningValues { get; init; }

        /// <summary>Opening slopes, one per concrete increment.</summary>
        public required double[] OpeningSlopes { get; init; }

        /// <summary>The planes at the start of the check span.</summary>
        public PlaneParts? AtStart { get; set; }

        public bool HasComposite { get; set; }

        /// <summary>
        /// This chain's differential history, or null where it has none.
        /// </summary>
        public DifferentialHistory? Differential { get; set; }

        /// <summary>The differential curvatures at the start of this check span.</summary>
        public DifferentialCurvatures? DifferentialAtStart { get; set; }

        /// <summary>The stage's self-weight differential curvature.</summary>
        public CalcValue<ReciprocalLength>? SelfWeight { get; set; }

        /// <summary>The topping's differential curvature.</summary>
        public CalcValue<ReciprocalLength>? Topping { get; set; }

        /// <summary>The stage's added-loads differential curvature.</summary>
        public CalcValue<ReciprocalLength>? AddedLoads { get; set; }

        /// <summary>
        /// The chain's deformation before the stage's new loads.
        /// </summary>
        public SectionDeformation? BeforeNewLoads { get; set; }

        public bool CracksBeforeNewLoads { get; set; }

        /// <summary>The ids of the concretes found cracked.</summary>
        public ImmutableHashSet<int> CrackedConcretes { get; set; }

        /// <summary>
        /// Seeds a chain from a state: its planes, differential curvatures, tendon and rebar responses and increments.
        /// </summary>
        public static Chain From(ChainState state, ChainKind kind) => new(kind)
        {
            Plane = new PlaneParts(state.Plane.Elastic, state.Plane.Creep, state.Plane.Shrinkage, state.Plane.Relaxation),
            SelfWeight = NonZero(state.Deformation.AtEnd.Curvature.SelfWeight),
            Topping = state.Deformation.AtEnd.Curvature.Topping is { } topping ? NonZero(topping) : null,
            AddedLoads = NonZero(state.Deformation.AtEnd.Curvature.AddedLoads),
            Tendons = [.. state.Tendons.Select(tendon => tendon.Stress)],
            Rebar = state.RebarStresses_MPa.AsSpan().ToArray(),
            LaterRebar = [.. state.LaterRebarStresses_MPa.Select(layers => layers.ToArray())],
            Increments = [.. state.Increments],
            OpeningValues = (double[])state.OpeningValues.Clone(),
            OpeningSlopes = (double[])state.OpeningSlopes.Clone(),
            CrackedConcretes = state.CrackedConcretes,
            Differential = state.Differential?.Copy(),
        };

        /// <summary>
        /// Stress arrays, opening arrays and the increment list are copied, so writes to one chain
        /// never reach the other. Increment items, planes, curvatures, the differential-free fields
        /// and the cracked set are shared. AtStart, RebarAtStart, LaterRebarAtStart,
        /// DifferentialAtStart, HasComposite, BeforeNewLoads and CracksBeforeNewLoads are not
        /// carried over and start at their defaults.
        /// </summary>
        public Chain Copy(ChainKind kind) => new(kind)
        {
            Plane = Plane,
            SelfWeight = SelfWeight,
            Topping = Topping,
            AddedLoads = AddedLoads,
            Tendons = (CalcValue<Pressure>[])Tendons.Clone(),
            TendonsAtStart = TendonsAtStart is null ? null : (CalcValue<Pressure>[])TendonsAtStart.Clone(),
            Rebar = (double[])Rebar.Clone(),
            LaterRebar = [.. LaterRebar.Select(layers => (double[])layers.Clone())],
            Increments = [.. Increments],
            OpeningValues = (double[])OpeningValues.Clone(),
            OpeningSlopes = (double[])OpeningSlopes.Clone(),
            CrackedConcretes = CrackedConcretes,
            Differential = Differential?.Copy(),
        };
    }
}
