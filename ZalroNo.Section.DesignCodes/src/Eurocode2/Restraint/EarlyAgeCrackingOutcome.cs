namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>Whether the early-age episode cracked the section.</summary>
public enum EarlyAgeCrackingOutcome
{
    Uncracked,
    Cracked
}
