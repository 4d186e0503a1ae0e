/*
 * Names a published pattern by manufacturer, rung and drawing number; as a record it compares by
 * value.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record PublishedPattern(
    string Manufacturer,
    string Rung,
    string DrawingNumber);
