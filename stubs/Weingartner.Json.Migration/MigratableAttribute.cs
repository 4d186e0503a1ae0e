// Stand-in for the Weingartner.Json.Migration package, which is not served here.
namespace Weingartner.Json.Migration;

/// <summary>
/// Marks a type whose stored data is upgraded by its static Migrate_N(JObject, JsonSerializer)
/// methods. The hash names the stored shape the migrations were written for.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class MigratableAttribute : Attribute
{
    public MigratableAttribute(string hash)
    {
        Hash = hash;
    }

    public string Hash { get; }
}
