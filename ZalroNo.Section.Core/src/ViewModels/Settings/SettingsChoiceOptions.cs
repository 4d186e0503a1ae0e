/*
 * Builds a SettingsChoiceOption<T> in one call. Description, key and unavailability stay null
 * unless given.
 */
namespace ZalroNo.Section.Core.ViewModels.Settings;

public static class SettingsChoiceOptions
{
    public static SettingsChoiceOption<T> For<T>(T value, string name, string? description = null,
        string? key = null, UnavailableReason? unavailable = null) =>
        new SettingsChoiceOption<T>
        {
            Value = value,
            Name = name,
            Description = description,
            Key = key,
            Unavailable = unavailable,
        };
}
