using System.Text.Json;
using ZalroNo.Persistence;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The JSON shape of the project file: the persistence defaults (camel-case names, indented), with
/// every enum written by name and read only as one of its defined members.
/// </summary>
public static class ProjectFileJson
{
    public static JsonSerializerOptions Options { get; } = new(JsonMigrator.DefaultOptions)
    {
        Converters = { new DefinedEnumMembersOnly() },
    };
}
