namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>What governs a combined shear and torsion verdict.</summary>
public enum ShearTorsionGoverningMechanism
{
    CombinedInteraction,
    ShearAlone,
    NoTensionChord
}
