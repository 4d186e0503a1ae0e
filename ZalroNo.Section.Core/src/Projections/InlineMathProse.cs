namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One string written to be read as prose, marked at the place it is produced rather than guessed at where it
/// is bound.
///
/// The marker is what makes a converter point into it: a renderer that read <see cref="string"/> could not tell
/// prose from a string that merely happens to need no markup, and a value known to hold none could not opt out.
/// </summary>
public readonly record struct InlineMathProse(string Value)
{
    /// <summary>
    /// Also true for default(InlineMathProse), whose Value is null. ToString then returns null.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Value);

    public static InlineMathProse Empty { get; } = new(string.Empty);

    public override string ToString() => Value;

    /// <summary>
    /// Any string converts silently, so assigning text marks it as prose.
    /// </summary>
    public static implicit operator InlineMathProse(string value) => new(value);
}
