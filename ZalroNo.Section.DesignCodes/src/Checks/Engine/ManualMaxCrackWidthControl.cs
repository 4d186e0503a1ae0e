namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>Where the maximum crack width is set.</summary>
public abstract record ManualMaxCrackWidthControl
{
    /// <summary>
    /// Private, so ExposureClassSettings and MemberHeader are the only possible subtypes.
    /// </summary>
    private ManualMaxCrackWidthControl() { }

    /// <summary>Set in the exposure class settings.</summary>
    public sealed record ExposureClassSettings : ManualMaxCrackWidthControl;

    /// <summary>Set in the member header.</summary>
    public sealed record MemberHeader : ManualMaxCrackWidthControl;

}
