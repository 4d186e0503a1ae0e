/*
 * Immutable durability inputs with defaults of L50, S4 and a MaxVctEkv of 0.5. The other two
 * properties take their enum's zero value.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public sealed record DurabilityInputParameters
{
    public LifeClass LifeClass { get; init; } = LifeClass.L50;
    public CorrosionSensitivity CorrosionSensitivity { get; init; }
    public StructuralClass StructuralClass { get; init; } = StructuralClass.S4;
    public PCKlinker PCKlinker { get; init; }
    public double MaxVctEkv { get; init; } = 0.5;
}
