namespace ZalroNo.Section.Core.Services.Telemetry;

/// <summary>How a feature was used: by the engineer's own hand, or through the assistant.</summary>
public enum EditRoute
{
    Manual,
    AI,
}
