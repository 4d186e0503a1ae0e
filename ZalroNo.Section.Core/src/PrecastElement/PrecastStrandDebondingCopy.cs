/*
 * Holds the messages a strand's debonded lengths are rejected with, so each wording is written
 * once.
 */
namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>The messages a strand's debonded lengths are rejected with.</summary>
internal static class PrecastStrandDebondingCopy {
    public const string Negative = "Enter a debonded length of zero or more.";

    /// <summary>
    /// Sets the rule that the two debonded lengths together must stay below the member length.
    /// </summary>
    public const string TooLong = "Reduce the debonded lengths so their sum is less than the member length.";

    public const string HollowCore = "Set both debonded lengths to zero for a hollow core strand.";

    public const string MemberTooShort = "Enter a member length greater than the sum of the debonded lengths on each strand.";
}
