using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The JSON shape of the Precast Element project file: the State layer's
/// project file options (<see cref="ProjectFileJson"/>), with the prestressing
/// state's transfer basis left out.
/// </summary>
public static class PrecastProjectJson
{
    /// <summary>
    /// The JSON name of the prestressing state's property that the Precast
    /// Element file does not carry.
    /// </summary>
    internal const string TransferBasisKey = "transferBasis";

    /// <summary>
    /// Removes the transfer basis property from the prestressing state's type
    /// info; leaves any other type info unchanged.
    /// </summary>
    private static void WithoutTheSectionsTransferBasis(JsonTypeInfo info)
    {
        if (info.Type != typeof(PrestressingState))
        {
            return;
        }

        // Name is the JSON name after the naming policy, so TransferBasisKey must match it
        // exactly. Single throws if no property or several carry that name. The error surfaces
        // when the prestressing state's type info is first built, not when the options are
        // created.
        info.Properties.Remove(
            info.Properties.Single(property => property.Name == TransferBasisKey));
    }

    /// <summary>Options: the project file options, with a resolver that leaves out the prestressing state's transfer basis.</summary>
    public static JsonSerializerOptions Options { get; } = new(ProjectFileJson.Options)
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            // Runs whenever the resolver builds a type info, for reading and
            // writing alike.
            Modifiers =
            {
                WithoutTheSectionsTransferBasis,
            },
        },
    };
}
