using System.Globalization;
using System.Text.RegularExpressions;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The designations the grade pickers recognise by name alone, beside the grades the libraries list.
/// </summary>
public static partial class StandardMaterials
{
    public static partial class Concrete
    {
        /// <summary>The Swedish K series as its libraries list it; "K 65" is a member the lists leave out.</summary>
        private const string KSeriesListed = "K 16, K 20, K 25, K 30, K 35, K 40, K 45, K 50, K 55, K 60, K 70, K 80";

        /// <summary>
        /// The K-series grade a whole query names — "K 30", "K30" or "k 30" — written as the libraries write
        /// it, or <see langword="null"/> when the query is not a K number.
        /// </summary>
        public static RecognisedDesignation? RecognisedKSeries(string query)
        {
            var match = Regex.Match(query ?? "", @"^\s*[Kk]\s*(\d{1,3})\s*$");
            if (!match.Success || int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) is not (> 0 and var cube))
            {
                return null;
            }

            return new RecognisedDesignation
            {
                Designation = $"K {cube}",
                LibraryId = "bkr-94",
                Summary = $"{cube} MPa cube strength",
                WhatTheDocumentsSay = "The K number is the required strength on a 150 mm cube.",
                RelatedDesignations = KSeriesListed,
                EditorSourceNote = $"{cube} MPa cube strength",
            };
        }
    }

    public static partial class Reinforcement
    {
        /// <summary>
        /// The names the standards print for a grade that no longer match it. The first commit carries no
        /// alias table, so none is offered.
        /// </summary>
        public static IReadOnlyList<GradeAlias> Aliases { get; } = [];

        /// <summary>
        /// The designation forms recognised for a grade the catalogue may not list, each with its surface,
        /// ductility and forming. The first commit carries no designation table, so none is offered.
        /// </summary>
        public static IReadOnlyList<RecognisedReinforcement> RecognisedDesignations { get; } = [];
    }
}
