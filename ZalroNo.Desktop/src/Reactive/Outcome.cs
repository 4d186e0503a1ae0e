namespace ZalroNo.Desktop.Reactive;

/// <summary>
/// Discriminated union encoding the three meaningful states of an async load:
/// never started, succeeded with a value, or failed with an error message.
/// </summary>
/// <remarks>
/// Modelled as an abstract record restricted to the three nested sealed
/// records below: the <c>private Outcome()</c> constructor prevents derived types
/// outside this type, and the sealed leaf records prevent further derivation.
/// 
/// The singleton <see cref="None"/> represents a load that has never been
/// triggered — callers do not need to allocate one per view model instance.
/// </remarks>
public abstract record Outcome<T>
{
    /// <summary>The single, shared "not yet loaded" sentinel.</summary>
    public static readonly Outcome<T> None = new NeverComputed();

    /// <summary>
    /// Nested records can reach this private constructor, so only the three cases below can exist.
    /// A switch over them still needs a discard arm, because the compiler does not treat this set
    /// of cases as closed.
    /// </summary>
    private Outcome()
    {
    }

    /// <summary>
    /// The "load has never been triggered" state. Distinct from <see cref="Failed"/>
    /// and <see cref="Success"/>.
    /// </summary>
    public sealed record NeverComputed : Outcome<T>;

    /// <summary>The load succeeded and produced <paramref name="Value"/>.</summary>
    public sealed record Success(T Value) : Outcome<T>;

    /// <summary>The load threw an exception; <paramref name="Message"/> is the human-readable reason.</summary>
    public sealed record Failed(string Message) : Outcome<T>;
}
