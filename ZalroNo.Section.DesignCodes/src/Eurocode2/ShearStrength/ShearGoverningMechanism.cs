namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>What limits a shear capacity.</summary>
public enum ShearGoverningMechanism
{
    ConcreteOnly,
    UpperLimitWithoutShearReinforcement,
    NoTensionChord,
    StirrupYield,
    StrutCrushing
}
