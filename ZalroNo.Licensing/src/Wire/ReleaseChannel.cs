using System.Text.Json.Serialization;

namespace ZalroNo.Licensing.Wire;

/// <summary>Which update track this install follows.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ReleaseChannel>))]
public enum ReleaseChannel
{
    /// <summary>The normal release track.</summary>
    Stable,

    /// <summary>The preview release track.</summary>
    Beta
}
