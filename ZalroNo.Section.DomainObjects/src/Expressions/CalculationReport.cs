using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace ZalroNo.Section.DomainObjects.Expressions
{
    /// <summary>
    /// An immutable ordered list of calculation steps for LaTeX report generation.
    /// </summary>
    public record CalculationReport
    {
        /// <summary>
        /// This list is used as given and is not copied. It can be empty when FromSections gets no
        /// sections.
        /// </summary>
        private readonly IReadOnlyList<CalculationSection> _sections;

        /// <summary>The ordered sections of this report.</summary>
        public IReadOnlyList<CalculationSection> Sections => _sections;

        /// <summary>
        /// Flattens all steps from all sections into a single list.
        /// </summary>
        public IReadOnlyList<CalculationStep> Steps =>
            Sections.SelectMany(s => s.Steps).ToList();

        public CalculationReport(IReadOnlyList<CalculationStep> steps)
        {
            // One section with an empty title, so ToLaTeX renders these steps as a flat list.
            _sections = new[] { new CalculationSection("", steps) };
        }

        public CalculationReport(IReadOnlyList<CalculationSection> sections)
        {
            _sections = sections;
        }

        public static CalculationReport Empty => new(Array.Empty<CalculationStep>());

        /// <summary>Creates a report from a list of sections.</summary>
        public static CalculationReport FromSections(IReadOnlyList<CalculationSection> sections) => new(sections);

        /// <summary>
        /// Renders a multi-line LaTeX block combining all steps across sections.
        /// </summary>
        public string ToLaTeX()
        {
            // If no section has a title, every step is joined with a LaTeX row break. Otherwise
            // each non-empty section renders itself, so sections with no steps are skipped.
            if (!Sections.Any(s => !string.IsNullOrEmpty(s.Title)))
            {
                return string.Join(" \\\\ ", Steps.Select(s => s.ToLaTeX()));
            }
            return string.Join(" \\\\ ", Sections
                .Where(s => s.Steps.Count > 0)
                .Select(s => s.ToLaTeX()));
        }
        public string ToLaTeX(UnitPreferences prefs)
        {
            // This follows the same flat-or-sectioned rule as ToLaTeX(), with the unit preferences
            // passed through.
            if (!Sections.Any(s => !string.IsNullOrEmpty(s.Title)))
            {
                return string.Join(" \\\\ ", Steps.Select(s => s.ToLaTeX(prefs)));
            }
            return string.Join(" \\\\ ", Sections
                .Where(s => s.Steps.Count > 0)
                .Select(s => s.ToLaTeX(prefs)));
        }

        /// <summary>
        /// The symbolic and numeric variants always flatten the steps and ignore section titles.
        /// </summary>
        public string ToSymbolicLaTeX() => string.Join(" \\\\ ", Steps.Select(s => s.ToSymbolicLaTeX()));

        public string ToNumericLaTeX() => string.Join(" \\\\ ", Steps.Select(s => s.ToNumericLaTeX()));

        public string ToNumericLaTeX(UnitPreferences prefs) =>
            string.Join(" \\\\ ", Steps.Select(s => s.ToNumericLaTeX(prefs)));

        /// <summary>Returns a new report with the given typed symbol step appended.</summary>
        public CalculationReport WithStep(SymbolDef symbol, Expr expression, string? unit = null)
        {
            // Steps builds a new list on every read, so it is read only once here. The result is a
            // single untitled report, so existing section titles are dropped.
            var existing = Steps;
            var arr = new CalculationStep[existing.Count + 1];
            int i = 0;
            foreach (var s in existing) arr[i++] = s;
            arr[i] = new CalculationStep(symbol, expression, unit: unit);
            return new CalculationReport(arr);
        }

        /// <summary>Returns a new report with all given steps appended.</summary>
        public CalculationReport WithSteps(params CalculationStep[] newSteps)
        {
            // Existing steps come first and the new steps follow in argument order. Section titles
            // are dropped here too.
            var existing = Steps;
            var arr = new CalculationStep[existing.Count + newSteps.Length];
            int i = 0;
            foreach (var s in existing) arr[i++] = s;
            newSteps.AsSpan().CopyTo(arr.AsSpan(i));
            return new CalculationReport(arr);
        }
    }
}
