using System;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The display copy for the national annex editions the picker offers.
/// </summary>
public static class NationalAnnexEditionCopy
{
    public const string SwedishEditions = "BFS 2024:6 replaces EKS 11 and EKS 12 from 1 July 2025; they may be used only under the transitional provisions in BFS 2024:14.";

    /// <summary>
    /// Ordinal, case-sensitive prefix test: a name already beginning with its regulation stays as
    /// is, otherwise the regulation is appended in parentheses.
    /// </summary>
    public static string PickerLabel(NationalAnnexVersionOption edition) =>
        edition.DisplayName.StartsWith(edition.Regulation, StringComparison.Ordinal)
            ? edition.DisplayName
            : $"{edition.DisplayName} ({edition.Regulation})";
}
