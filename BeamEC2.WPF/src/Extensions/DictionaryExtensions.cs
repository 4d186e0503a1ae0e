/*
 * Returns the default of TValue for a null or missing key instead of throwing.
 */
namespace BeamEC2.WPF.Extensions;

public static class DictionaryExtensions
{
	public static TValue? GetValue<TKey, TValue>(this Dictionary<TKey, TValue?> dic, TKey key)
	{
		if (key == null)
		{
			return default;
		}

		if (!dic.TryGetValue(key, out var result))
		{
			return default;
		}

		return result;
	}
}
