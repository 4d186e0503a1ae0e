using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// Represents the input mode for prestress loss calculations.
/// Can be either Computed (calculated from input parameters) or Manual (user-specified loss values).
/// </summary>
public abstract record LossInputMode
{
    /// <summary>
    /// Nested types can reach the private constructor, so Computed and Manual are the only cases a
    /// switch on the mode must handle.
    /// </summary>
    private LossInputMode()
    {
    } // Private constructor prevents external inheritance

    public sealed record Computed : LossInputMode;

    public sealed record Manual(Pressure ElasticLoss, Pressure TimeDependentLoss) : LossInputMode;
}

public static class MaterialAccessHelpers
{
    public static Concrete GetConcreteMaterial(this PrestressedSection section)
    {
        // Single throws if the geometries hold no material or more than one distinct material, so
        // the message below is reached only when the single material is not Concrete.
        return section.ConcreteGeometries.Select(x => x.Material)
                   .Distinct()
                   .Single() is Concrete concrete
            ? concrete
            : throw new InvalidOperationException("PrestressedSection must contain exactly one concrete material.");
    }

    public static SteelStrand GetStrandMaterial(PrestressedSection section)
    {
        // Throws unless every bonded strand shares one distinct material; an empty strand list
        // also throws.
        return section.BondedStrandGeometries.Select(x => x.Material).Distinct().Single();
    }

    /// <summary>
    ///     Safely retrieves concrete material, returning null if not found.
    /// </summary>
    public static Concrete? GetConcreteMaterialSafe(PrestressedSection section)
    {
        // Reads only the first concrete geometry and does not check that the others share its
        // material. Returns null when there are no geometries or the first material is not
        // Concrete.
        return section.ConcreteGeometries.FirstOrDefault()
            ?.Material is Concrete concrete
            ? concrete
            : null;
    }

    /// <summary>
    ///     Safely retrieves strand material, returning null if not found.
    /// </summary>
    public static SteelStrand? GetStrandMaterialSafe(PrestressedSection section)
    {
        // Reads only the first strand; the other strands are not checked against it.
        return section.BondedStrandGeometries.Count == 0
            ? null
            : section.BondedStrandGeometries[0].Material;
    }

    public static Pressure InterpolateConcreteStressAtPoint(
        PrestressedSection section,
        StressAnalysisResult stressResult,
        Point point)
    {
        return stressResult.ConcreteStressField.GetStressAt(point);
    }

    public static SteelBar GetRebarMaterial(PrestressedSection section)
    {
        return section.LumpedReinforcementGeometries.Select(x => x.Material)
                   .Distinct()
                   .Single() is SteelBar steelBar
            ? steelBar
            : throw new InvalidOperationException("PrestressedSection must contain exactly one reinforcement bar material.");
    }

    /// <summary>
    ///     Safely retrieves rebar material, returning null if not found.
    /// </summary>
    public static SteelBar? GetRebarMaterialSafe(this PrestressedSection section)
    {
        // Also returns null when the first material is not a SteelBar.
        return section.LumpedReinforcementGeometries.Count == 0
            ? null
            : section.LumpedReinforcementGeometries[0].Material as SteelBar;
    }

    /// <summary>
    ///     Extracts top and bottom fiber stresses from concrete stress field.
    /// </summary>
    public static (Pressure TopStress, Pressure BottomStress) GetExtremeFiberStresses(StressAnalysisResult stressResult)
    {
        var topStress = stressResult.ConcreteStressField.GetStressAtTopFiber();
        var bottomStress = stressResult.ConcreteStressField.GetStressAtBottomFiber();
        return (topStress, bottomStress);
    }
}

/// <summary>
///     Unified input record for all prestress loss calculation methods.
/// </summary>
public sealed record PrestressLossInputs
{
    public required Pressure InitialStress { get; init; }
    public required string InitialStressSource { get; init; }
    public required PrestressingSteelGrade Grade { get; init; }
    public required RelaxationClass RelaxationClass { get; init; }
    public required ElasticShorteningMethod ElasticShortening { get; init; }
    /// <summary>
    /// The required members below must be set whatever the Mode, even for Manual.
    /// </summary>
    public required LossInputMode Mode { get; init; }

    // Concrete material properties (needed for computed mode)
    public required Pressure ConcreteModulusAtTransfer { get; init; }
    public required Pressure ConcreteModulusFinal { get; init; }
    public required Pressure ConcreteStressAtTendonTransfer { get; init; }
    public required Pressure ConcreteStressAtTendonQuasiPermanent { get; init; }
    public required string ConcreteStressAtTendonTransferBasis { get; init; }
    public required string ConcreteStressAtTendonQuasiPermanentBasis { get; init; }
    public required double CreepCoefficient { get; init; }
    public required double ShrinkageStrain { get; init; }

    // Section properties
    public required Area TendonArea { get; init; }
    public required Area ConcreteArea { get; init; }
    public required AreaMomentOfInertia ConcreteSecondMoment { get; init; }
    public required Length TendonEccentricity { get; init; }
    /// <summary>
    /// Optional, so it may be null when no governing combination is recorded.
    /// </summary>
    public string? GoverningQuasiPermanentCombination { get; init; }
    public required ToppingShrinkageStress ToppingShrinkage { get; init; }
}
