using ZalroNo.UI.Helpers;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Whether a cell's text means a number, for the editor to
/// check a value against wherever typed text is read.
/// </summary>
public static class TypedNumber
{
    /// <summary>
    /// Whether <paramref name="text"/> is a number as the
    /// flexible decimal formatter reads it, with
    /// <paramref name="value"/> set to it, or to 0 where it is not.
    /// </summary>
    public static bool TryParse(string text, out double value)
    {
        double? parsed = FlexibleDecimalNumberFormatter.Instance.ParseDouble(text);
        // Failure also yields 0, which is a valid number too, so callers must go by the return
        // value, not by value.
        value = parsed ?? 0;
        return parsed is not null;
    }
}
