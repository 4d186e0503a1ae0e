using System.Globalization;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>The words a library's period in force is shown with.</summary>
public static class InForcePeriodCopy
{
    /// <summary>"In force from 2005-01-01", or with its withdrawal date once it has one.</summary>
    public static string Heading(InForcePeriod period) => period.End is { } end
        ? $"In force {Date(period.Start)} to {Date(end)}"
        : $"In force from {Date(period.Start)}";

    private static string Date(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
