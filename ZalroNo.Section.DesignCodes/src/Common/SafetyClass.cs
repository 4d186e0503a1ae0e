namespace ZalroNo.Section.DesignCodes.Common;

/// <summary>The structural safety class, which sets the factor K_FI on the ULS partial factors.</summary>
public enum SafetyClass
{
    SC1,
    SC2,
    SC3
}
