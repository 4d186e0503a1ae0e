/*
 * Checks the span list typed into MultipleSpansInput as free text. The text is split on commas,
 * semicolons and spaces, and each piece is parsed as an invariant-culture number. At most one
 * failure is reported: a bad number format first, then a span under 100, then an empty list. Blank
 * or whitespace-only input passes with no failure.
 */
using System.Globalization;
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class MultipleSpansValidator : AbstractValidator<SpansViewModel>
{
    public MultipleSpansValidator()
    {
        RuleFor(x => x.MultipleSpansInput)
            .Custom((input, context) =>
            {
                if (string.IsNullOrWhiteSpace(input))
                    return;

                var parts = input.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var validLengths = new List<double>();
                var hasInvalidFormat = false;
                var hasTooShortSpan = false;

                foreach (var part in parts)
                {
                    // Only the space character is a separator, so tabs or line breaks around a
                    // piece are removed here before parsing.
                    var trimmedPart = part.Trim();
                    // Invariant culture means "2.5" parses as 2.5, while "2,5" is split by the
                    // comma into two spans, 2 and 5.
                    if (double.TryParse(trimmedPart, NumberStyles.Float, CultureInfo.InvariantCulture, out var length))
                    {
                        validLengths.Add(length);
                        if (length < 100)
                            hasTooShortSpan = true;
                    }
                    else if (!string.IsNullOrWhiteSpace(trimmedPart))
                    {
                        // A piece that is only whitespace after trimming, such as a lone tab,
                        // skips this flag and is ignored.
                        hasInvalidFormat = true;
                    }
                }

                if (hasInvalidFormat)
                {
                    context.AddFailure("Invalid number format. Use only numbers separated by commas, semicolons, or spaces.");
                    return;
                }

                if (hasTooShortSpan)
                {
                    context.AddFailure("All span lengths must be at least 100 mm.");
                    return;
                }

                // Reached for input like ",,;", which is not blank but leaves no pieces after
                // splitting.
                if (validLengths.Count == 0)
                    context.AddFailure("Please enter at least one span length.");
            });
    }
}
