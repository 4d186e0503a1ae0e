namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>The method the web shear of a hollow-core unit is checked by.</summary>
public enum HollowCoreWebShearMethod
{
    En1168Simplified,
    Eq64AtTheCentroid,
    En1168General
}
