namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>The ledge of a member a load or a check reads.</summary>
public enum LedgeSide
{
    Left,
    Right
}
