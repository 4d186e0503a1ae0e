using System.Diagnostics;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The action a basic load stands for: its origin, with the payload that fixes its combination factors.
/// </summary>
[JsonDerivedType(typeof(Permanent), "permanent")]
[JsonDerivedType(typeof(Accidental), "accidental")]
[JsonDerivedType(typeof(Imposed), "imposed")]
[JsonDerivedType(typeof(Snow), "snow")]
[JsonDerivedType(typeof(Wind), "wind")]
[JsonDerivedType(typeof(Temperature), "temperature")]
[JsonDerivedType(typeof(Custom), "custom")]
public abstract record LoadAction
{
    private LoadAction()
    {
    }

    public T Match<T>(
        Func<Permanent, T> permanent,
        Func<Accidental, T> accidental,
        Func<Imposed, T> imposed,
        Func<Snow, T> snow,
        Func<Wind, T> wind,
        Func<Temperature, T> temperature,
        Func<Custom, T> custom) => this switch
    {
        Permanent p => permanent(p),
        Accidental a => accidental(a),
        Imposed i => imposed(i),
        Snow s => snow(s),
        Wind w => wind(w),
        Temperature t => temperature(t),
        Custom c => custom(c),
        _ => throw new UnreachableException(),
    };

    public sealed record Permanent() : LoadAction;

    public sealed record Accidental() : LoadAction;

    /// <summary>An imposed load of a category of use.</summary>
    public sealed record Imposed(ImposedCategory Category) : LoadAction;

    /// <summary>A snow load of a snow load class.</summary>
    public sealed record Snow(SnowClass Class) : LoadAction;

    public sealed record Wind() : LoadAction;

    public sealed record Temperature() : LoadAction;

    /// <summary>A variable action with combination factors of its own.</summary>
    public sealed record Custom(double Psi0, double Psi1, double Psi2) : LoadAction;
}
