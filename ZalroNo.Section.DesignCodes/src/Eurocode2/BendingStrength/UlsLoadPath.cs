namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>How the actions are taken to failure: N and M scaled together, or N held while M grows.</summary>
public enum UlsLoadPath
{
    Proportional,
    ConstantAxial
}
