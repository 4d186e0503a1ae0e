namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>Why a Not applicable row formed no verdict.</summary>
public enum NotRunKind
{
    WaitingOnPageInput,
    WaitingOnRowSetting,
    SwitchedOff,
    NothingToCheck,
}
