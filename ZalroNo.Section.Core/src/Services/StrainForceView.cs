using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Services;

/// <summary>
///     Where the strain-and-force view stands in its workflow: reported as it stands. It
///     is to be run before it can be shown; once run, consult the staged diagrams and the
///     per-load-combination diagrams.
/// </summary>
public abstract record StrainForceView
{
    /// <summary>
    /// The private constructor closes the hierarchy: only the records nested here can derive from
    /// StrainForceView, so these five states are the only ones a view can be in.
    /// </summary>
    private StrainForceView()
    {
    }

    /// <summary>The design has been staged: the staged diagram is readable.</summary>
    public sealed record Staged(
        PrestressedSection Slab,
        SectionTopping.Cast Topping,
        LoadCombinationState LoadCase)
        : StrainForceView
    {
        /// <summary>
        ///     The characteristic prestress reading passed on to the staged diagram.
        /// </summary>
        public CharacteristicPrestressReading? Prestress { get; init; }

        /// <summary>
        ///     The staged diagram, computed from the slab, its topping and the load case
        ///     split into its loading conditions.
        /// </summary>
        public StagedStrainForceDiagram Draw(
            ConcreteGrade slabGrade,
            IEnumerable<BasicLoadState> basicLoads,
            MemberType memberType,
            IReadOnlyList<ReinforcementBarState> bars) =>
            StrainForceDiagramService.ComputeStaged(
                Slab, Topping, slabGrade,
                LoadingConditionSplitOf.Of(LoadCase, basicLoads.ToDictionary(b => b.Id), memberType),
                LoadCase, memberType, bars, Prestress);
    }

    /// <summary>
    ///     A load combination is displayed on the prestressed slab: this load case's
    ///     diagrams. <paramref name="Field"/> is the finished analysis behind the
    ///     combination's load envelope.
    /// </summary>
    public sealed record AtCharacteristic(
        PrestressedSection Section,
        LoadCombinationState LoadCase,
        StressAnalysisResult Field,
        CharacteristicPrestressReading? Prestress)
        : StrainForceView
    {
        /// <summary>
        ///     The load-case diagram, computed from the analysis behind this
        ///     combination's load envelope, with the prestress reading attached.
        /// </summary>
        public StrainForceDiagramData? Draw(
            MemberType memberType,
            MinimumEccentricityMode minimumEccentricityMode,
            IReadOnlyList<ReinforcementBarState> bars,
            UlsLoadPath loadPath,
            ForceRegimeBasis regimeBasis)
        {
            // Compute returns a nullable diagram. The finished analysis in Field is handed over as
            // given and is not re-run here.
            var result = StrainForceDiagramService.Compute(
                Section, LoadCase, memberType, minimumEccentricityMode, bars, loadPath, regimeBasis,
                Field);
            // A null result from Compute is passed on unchanged, so the caller gets no diagram
            // rather than an empty one. Otherwise `with` returns a copy whose Prestress is this
            // view's reading, replacing whatever the computed record carried.
            return result is null ? null : result with { Prestress = Prestress };
        }
    }

    /// <summary>The diagram is withheld at a characteristic load combination.</summary>
    public sealed record WithheldAtCharacteristic : StrainForceView;

    /// <summary>The diagram is withheld until the design is run.</summary>
    public sealed record AwaitingTheRun : StrainForceView;

    /// <summary>The view is on the section, with no diagram to draw.</summary>
    public sealed record OnTheSection : StrainForceView;
}
