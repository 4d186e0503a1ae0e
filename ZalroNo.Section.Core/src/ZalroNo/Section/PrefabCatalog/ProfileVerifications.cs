/*
 * Turns a ProfileVerification value into the fixed sentence that says how a catalogue entry's
 * dimensions were established. It keeps no state; each call goes through the record's exhaustive
 * Match, so adding a verification kind changes Match's signature and this call cannot compile
 * until that kind gets its own wording.
 */
namespace ZalroNo.Section.PrefabCatalog;

public static class ProfileVerifications
{
    /// <summary>
    /// The verification paragraph: the page's own words for what was actually done.
    /// </summary>
    public static string Statement(ProfileVerification verification)
    {
        // Null is rejected up front, because calling Match on a null reference would fail anyway,
        // and this way the failure names the argument.
        ArgumentNullException.ThrowIfNull(verification);

        // These lambdas are matched to the Match parameters by position, so
        // TracedGeometryAndSelfWeight returns the second sentence. All of them are Func<string>,
        // so if two are swapped the code still compiles but gives a kind the wrong wording.
        return verification.Match(
            () => "Measured off the manufacturer's drawing, and checked against nothing they publish.",
            () => "Measured off the manufacturer's drawing and checked against the self-weight they publish. They publish no section properties to check it against.",
            () => "Measured off the manufacturer's drawing. The self-weight they obtained by weighing is shown beside ours, and the difference is not treated as a check on either.",
            () => "Measured off the manufacturer's drawing and checked against the self-weight and section properties they publish.",
            () => "Measured off the manufacturer's drawing and checked against the section properties they publish. The self-weight they obtained by weighing is shown beside ours, and the difference is not treated as a check on either.",
            () => "Measured off the manufacturer's drawing and checked against the section properties they publish. The resistances they publish and the self-weight they obtained by weighing are shown beside ours, not checked against them.",
            () => "Measured off the manufacturer's drawing. The section properties and resistances they publish and the self-weight they obtained by weighing are shown beside ours, not checked against them.");
    }
}
