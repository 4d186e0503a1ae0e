/*
 * Limits calculation annotation text to MaximumLength characters. Validate returns null or
 * short-enough text unchanged and throws ArgumentException for anything longer.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

public static class CalculationAnnotation
{
    public const int MaximumLength = 160;

    public static string? Validate(string? value)
    {
        // The check is inclusive, so text of exactly 160 characters still passes.
        if (value is null || value.Length <= MaximumLength)
            return value;

        throw new ArgumentException(
            $"Calculation annotations cannot exceed {MaximumLength} characters. " +
            "Keep the current-case fact inline and move background explanation behind progressive disclosure.",
            nameof(value));
    }
}
