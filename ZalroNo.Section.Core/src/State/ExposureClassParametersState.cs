/*
 * Holds a section's durability settings as an immutable record whose defaults are exposure class
 * XC1, life class L50, structural class S4, automatic mode and a MaxVctEkv of 0.50. ComputeHash
 * folds every property into one value, and ToDurabilityInput hands a subset to the Eurocode 2
 * durability calculation.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.State;

public sealed record ExposureClassParametersState
{
    public ExposureClass ExposureClass { get; init; } = ExposureClass.XC1;

    public FreezeThawClass? FreezeThawClass { get; init; }

    public bool IsAutomatic { get; init; } = true;

    public LifeClass LifeClass { get; init; } = LifeClass.L50;

    public CorrosionSensitivity CorrosionSensitivity { get; init; }

    public StructuralClass StructuralClass { get; init; } = StructuralClass.S4;

    public PCKlinker PCKlinker { get; init; }

    public double MaxVctEkv { get; init; }  = 0.50;

    public double? ManualMaxCrackWidth_mm { get; init; }

    public double? ManualNominalCover_mm { get; init; }

    public double? ManualZetaFactor { get; init; }

    /// <summary>
    /// Each read builds a fresh instance that carries the defaults above.
    /// </summary>
    public static ExposureClassParametersState Empty => new();

    public int ComputeHash()
    {
        HashCode hash = new();

        hash.Add(ExposureClass);
        // Each nullable's HasValue flag goes in beside it, so an unset value and a set value that
        // hashes to zero give different inputs.
        hash.Add(FreezeThawClass.HasValue);
        hash.Add(FreezeThawClass);
        hash.Add(IsAutomatic);
        hash.Add(LifeClass);
        hash.Add(CorrosionSensitivity);
        hash.Add(StructuralClass);
        hash.Add(PCKlinker);
        hash.Add(ManualMaxCrackWidth_mm.HasValue);
        hash.Add(ManualMaxCrackWidth_mm);
        hash.Add(ManualNominalCover_mm.HasValue);
        hash.Add(ManualNominalCover_mm);
        hash.Add(ManualZetaFactor.HasValue);
        hash.Add(ManualZetaFactor);
        hash.Add(MaxVctEkv.GetHashCode());

        return hash.ToHashCode();
    }

    /// <summary>
    /// Exposure class, freeze-thaw class, the automatic flag and the manual overrides stay out of
    /// this input.
    /// </summary>
    public DurabilityInputParameters ToDurabilityInput() => new()
    {
        LifeClass = LifeClass,
        CorrosionSensitivity = CorrosionSensitivity,
        StructuralClass = StructuralClass,
        PCKlinker = PCKlinker,
        MaxVctEkv = MaxVctEkv
    };
}
