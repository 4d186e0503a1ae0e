using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Builds a <see cref="ConcreteSection"/> from the user's section-build inputs.
///
/// <see cref="SectionGeometryBuilder"/> builds the compound geometry and validates
/// placement; <see cref="PrestressedSectionAssembler"/> produces the prestressed section
/// and its <see cref="PrestressArtifacts"/>. This facade sequences those pieces, guards
/// against unresolved catalog references and shapes the <see cref="SectionBuildResult"/>.
/// </summary>
public static class ConcreteSectionFactory
{
    /// <summary>
    /// Builds the section for the current single-build path without exposing the sidecar.
    /// </summary>
    public static ConcreteSection? Create(ApplicationState state, CancellationToken ct = default) =>
        BuildResult(SectionBuildInputs.From(state), ct, CoordinateConvention.YZ).Section;

    /// <summary>
    /// This reads inputs from the application state and always uses the YZ convention.
    /// </summary>
    public static SectionBuildResult BuildResult(
        ApplicationState state,
        CancellationToken ct = default) =>
        BuildResult(SectionBuildInputs.From(state), ct, CoordinateConvention.YZ);

    public static SectionBuildResult BuildResult(
        SectionBuildInputs inputs,
        CancellationToken ct = default,
        CoordinateConvention convention = CoordinateConvention.YZ)
    {
        // Unresolved catalog reference (geometry or prestressing): build no section
        // rather than a silently unprestressed one.
        if (UnresolvedCatalogReference.Reason(inputs.Geometry, inputs.Prestressing) is not null)
            return new SectionBuildResult(null, null);

        // A null compound yields an empty result before any placement validation runs.
        CompoundGeometry? compound = SectionGeometryBuilder.BuildCompound(inputs, ct);
        if (compound is null)
            return new SectionBuildResult(null, null);

        // Placement is validated after the compound is built and before the prestress branch. Both
        // the plain and the prestressed paths are therefore checked.
        SectionGeometryBuilder.ValidatePlacementOrThrow(inputs, convention);

        // The topping rule is checked only on the unprestressed path.
        if (!inputs.Prestressing.IsPrestressed)
        {
            // A structural topping requires a prestressed slab.
            if (StructuralToppingOf.Geometry(inputs.Geometry) is not null)
            {
                throw new SectionConstructionException(
                    "A structural topping is cast on a prestressed slab. Add strands, or remove the topping.",
                    nameof(ConcreteSectionFactory));
            }
            // A plain section has no prestress artifacts, so the second value is null.
            return new SectionBuildResult(new ConcreteSection(compound), null);
        }

        PrestressArtifacts artifacts = PrestressedSectionAssembler.Build(inputs, ct);
        // The section returned is the assembler's final section, not the compound built above.
        return new SectionBuildResult(artifacts.FinalSection, artifacts);
    }
}
