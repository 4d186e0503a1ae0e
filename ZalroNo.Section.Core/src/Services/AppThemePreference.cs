using System.Text.Json;
using System.Text.Json.Serialization;

using ZalroNo.Persistence;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>Which colour scheme the app shows: follow Windows, or force one.</summary>
public enum AppThemePreference {
    /// <summary>
    /// System is first, so an unset preference follows Windows.
    /// </summary>
    System,
    Light,
    Dark,
}
