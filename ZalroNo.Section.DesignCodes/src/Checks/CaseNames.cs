namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Formatting of load-case names in governing descriptions.
/// </summary>
public static class CaseNames
{
	/// <summary>Dedup, then comma-join. For populations that may tag one case many times.</summary>
	public static string EachOnce(IEnumerable<string> namesOfCasesThatMayShareAName) => string.Join(", ", namesOfCasesThatMayShareAName.Distinct());

	/// <summary>Dedup, then "; "-join. For one sentence per case, already naming it.</summary>
	public static string EachSentenceOnce(IEnumerable<string> oneSentencePerCaseNamingIt) => string.Join("; ", oneSentencePerCaseNamingIt.Distinct());
}
