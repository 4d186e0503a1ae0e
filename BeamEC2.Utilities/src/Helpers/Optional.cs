namespace BeamEC2.Utilities.Helpers;

/// <summary>
/// An argument that may be left out: the default instance carries no value, so an UpdateWith call
/// keeps the current value for every argument that was not given.
/// </summary>
public readonly struct Optional<T>
{
    public Optional(T value)
    {
        Value = value;
        HasValue = true;
    }

    public bool HasValue { get; }

    public T Value { get; }

    public T GetValue(T fallback) => HasValue ? Value : fallback;

    public static implicit operator Optional<T>(T value) => new(value);
}
