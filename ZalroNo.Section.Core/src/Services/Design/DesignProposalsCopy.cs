using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Services.Design
{
    /// <summary>
    /// Every sentence the Proposals tab says. Each string is the UI's own previous hardcoded literal,
    /// moved verbatim, so the words the engineer reads do not change.
    /// </summary>
    /// <remarks>
    /// Design-search reasons are composed here: the engine returns a typed failure and this class
    /// decides what to say about it.
    /// </remarks>
    public static class DesignProposalsCopy
    {
        /// <summary>Tab-shell empty state: the search has never been run this session.</summary>
        public const string NoProposalsYetHeading = "No proposals yet";

        /// <inheritdoc cref="NoProposalsYetHeading"/>
        public const string NoProposalsYetDescription = "Run design to list layouts that pass every check, best first.";

        /// <summary>Tab-shell empty state: the run ended with nothing left to show.</summary>
        public const string NoProposalsToShowHeading = "No proposals to show";

        /// <summary>Tab-shell empty state: the search stopped on an error, so nothing was ranked.</summary>
        public const string SearchCouldNotFinishHeading = "The search could not finish";

        /// <inheritdoc cref="SearchCouldNotFinishHeading"/>
        public const string SearchCouldNotFinishDescription = "This run stopped on an error, so nothing was ranked. Run design again.";

        /// <summary>
        /// <see cref="InfeasibilityReason.NoneFound"/> - the search walked the whole range and nothing
        /// at all passed.
        /// </summary>
        public const string NoLayoutSatisfiedEveryCheck = "No layout in the search satisfied every active check. Try a larger section, a higher concrete grade, or relaxing a fixed restriction.";

        /// <summary>design_search_no_pass_generic - the claim when no size range was searched.</summary>
        public const string NoLayoutInTheSearch = "No layout in the search satisfied every active check.";

        /// <summary>The clause the slenderness cap cites.</summary>
        public const string SlendernessCapClause = "EC2 Eq. 5.40a";

        /// <summary>The lever when no size range was searched.</summary>
        public const string TryALargerSection = "Try a larger section, a higher concrete grade, or relaxing a fixed restriction.";

        /// <summary>design_stalled_lever_prefer_plausible_size_only (the closest candidate was not on the cap, or the width was not searched).</summary>
        public const string WidenTheRange = "Widen the range or raise the concrete grade.";

        /// <summary>design_stalled_lever_prefer_plausible_size_only (the closest candidate sits on the slenderness cap and the width was searched).</summary>
        public const string WidenTheWidthRange = "Widen the width range.";

        /// <summary>
        /// design_search_no_pass_open_line_unwalked_plausible_size - an open-ended search whose
        /// heaviest layout has not been reported as failing.
        /// </summary>
        public const string SearchFurther = "Run design again to search further.";

        /// <summary>design_search_no_pass_reason_stopped - the engineer's Stop closed the run before it ended and nothing had yet been verified.</summary>
        public const string StoppedBeforeAnyDesignWasVerified = "Stopped before any design was verified.";

        /// <summary>design_search_no_pass_reason_stopped - the same, but the run had already looked at candidates before it was closed.</summary>
        public const string StoppedBeforeADesignPassed = "Stopped before any design passed every active check.";

        /// <summary>Candidate-progress partial: before the search settles, the list is a running leader board.</summary>
        public const string SearchingHeading = "Searching";

        /// <summary>worth_a_boost_tried_label.</summary>
        public const string Tried = "tried";

        /// <summary>worth_a_boost_passing_label.</summary>
        public const string Pass = "pass";

        /// <summary>worth_a_boost_passing_none.</summary>
        public const string NothingPassesYet = "Nothing passes every check yet.";

        /// <summary>A listed proposal's caption while the search is still running.</summary>
        public const string BestSoFar = "Best so far. The order settles when the search ends.";

        /// <summary>
        /// Proposal-apply status line when the proposal kept the section at the same size.
        /// </summary>
        private const string ProposalAppliedAtTheSameSize = "Proposal applied - press Ctrl+Z to undo";

        public const string RectangularSectionsOnly = "Reinforcement proposals are available for rectangular sections only.";

        public const string NotForPrestressedSections = "Reinforcement proposals are not available for prestressed sections.";

        public const string AddAUlsLoadCase = "Add at least one ULS load case to propose a design.";

        public const string NoWidthRangeToSearch = "No section width range to search. Enter both bounds, at least one 50 mm step apart.";

        public const string NoHeightRangeToSearch = "No section height range to search. Enter both bounds, at least one 50 mm step apart.";

        /// <summary>The lower input's message when it is 0 or below.</summary>
        public const string WidthRangeStartsAtZero = "No section width range to search. Enter a smallest width above 0 mm.";

        /// <summary>The height counterpart of <see cref="WidthRangeStartsAtZero"/>.</summary>
        public const string HeightRangeStartsAtZero = "No section height range to search. Enter a smallest height above 0 mm.";

        /// <summary>
        /// <see cref="InfeasibilityReason.NoneFound"/> with a searched range - nothing at all passes.
        /// </summary>
        public static string NoSectionInRangeFound(string range)
        {
            return $"No section in {range} passed every active check.";
        }

        /// <summary>
        /// The size a stopped or empty run was searching - both axes, each only when it was searched.
        /// </summary>
        public static string SizeRange(SearchedSizeRange range)
        {
            var axes = new List<string>(2);
            if (range.Width is { } width)
            {
                // An axis whose range is null was not searched and is left out entirely.
                axes.Add($"b {DisplayFormat.AsWholeDimension(width.Min_mm)}-{DisplayFormat.AsWholeDimension(width.Max_mm)}");
            }

            if (range.Height is { } height)
            {
                axes.Add($"h {DisplayFormat.AsWholeDimension(height.Min_mm)}-{DisplayFormat.AsWholeDimension(height.Max_mm)}");
            }

            // Both axes give "b 250-400 × h 300-700 mm", and one axis gives "h 300-700 mm". With
            // neither axis the result is just " mm", since joining an empty list yields an empty
            // string.
            return string.Join(" × ", axes) + " mm";
        }

        /// <summary>
        /// design_search_no_pass_closest_candidate - a stopped or empty run names the size
        /// it got closest to, the binding failure there and how short it falls.
        /// </summary>
        /// <remarks>
        /// A check without a clause degrades to a bare name rather than to "(Name · )".
        /// </remarks>
        public static string Closest(ClosestCandidate closest)
        {
            var clause = DesignCheckClause.Full(closest.BindingClause);
            var citation = clause.Length == 0 ? "" : $" ({clause})";
            // Worked example: "Closest: 300×600 mm, at the h/b = 2.00 cap (EC2 Eq. 5.40a) -
            // Bending, η = 1.08." The cap phrase sits straight after "mm", and the citation is
            // appended only when the clause is non-empty.
            return $"Closest: {DisplayFormat.AsWholeDimension(closest.Width_mm)}×{DisplayFormat.AsWholeDimension(closest.Height_mm)} mm{OnTheCap(closest.OnTheCap)} - {closest.BindingCheckName}, " +
                $"η = {DisplayFormat.AsCoefficient(closest.Utilization)}{citation}.";
        }

        /// <summary>
        /// design_stalled_closest_named_as_height_limit - says the closest section was also at the
        /// slenderness ceiling.
        /// </summary>
        /// <remarks>
        /// Two readings: the engineer's own section's ratio, or the cap with its clause.
        /// </remarks>
        private static string OnTheCap(SlendernessCap cap)
        {
            // A null cap adds nothing, so an ordinary closest candidate reads without any h/b
            // phrase.
            return cap == null
                ? ""
                : cap.IsTheEngineersOwnSection
                    ? $", at the current section's h/b = {DisplayFormat.AsCoefficient(cap.Ratio)}"
                    : $", at the h/b = {DisplayFormat.AsCoefficient(cap.Ratio)} cap ({SlendernessCapClause})";
        }

        /// <summary>
        /// The reason copy, composed from the typed reason. A <see cref="InfeasibilityReason.Stopped"/>
        /// says whether anything was verified; a <see cref="InfeasibilityReason.Stalled"/> names the
        /// number of designs verified; an <see cref="InfeasibilityReason.NoneFound"/> names the
        /// searched range.
        /// </summary>
        public static string Describe(InfeasibilityReason reason)
        {
            // A stopped run says nothing about a closest candidate or a lever. Stalled and
            // none-found runs both build claim, closest and lever, differing only in the claim.
            return reason.Match(
                stopped => stopped.AnythingWasVerified ? StoppedBeforeADesignPassed : StoppedBeforeAnyDesignWasVerified,

                stalled => NothingPassed(
                    NoneOfTheFirstPassed(stalled.Verified),
                    stalled.Closest,
                    UnwalkedLever(stalled.Range, stalled.Closest, stalled.HeaviestLayoutFails)),

                none => NothingPassed(
                    Claim(none.Range),
                    none.Closest,
                    UnwalkedLever(none.Range, none.Closest, none.HeaviestLayoutFails)));
        }

        /// <summary>Claim, how far apart from passing it fell, and the lever - the three sentences a failure earns.</summary>
        private static string NothingPassed(string claim, ClosestCandidate closest, string lever)
        {
            // Without a closest candidate the reason is two sentences, claim then lever, joined by
            // a single space.
            return closest == null ? $"{claim} {lever}" : $"{claim} {Closest(closest)} {lever}";
        }

        /// <remarks>
        /// design_search_no_pass_open_line_unwalked_plausible_size - an open-ended search either names
        /// the heaviest layout's failure or asks for another run; a bounded one gets the range lever.
        /// </remarks>
        private static string UnwalkedLever(SearchedSizeRange range, ClosestCandidate closest, HeaviestLayoutFailure heaviest)
        {
            // Open-ended: there is no range to be short of.
            if (range == null)
            {
                // With no range, a heaviest layout that has not been reported as failing means the
                // search may not be exhausted, so the engineer is asked to run again. A reported
                // failure is named, followed by the larger-section advice.
                return heaviest == null ? SearchFurther : $"{HeaviestLayoutFailsToo(heaviest)} {TryALargerSection}";
            }

            return Lever(range, closest);
        }

        /// <summary>
        /// design_search_no_pass_heaviest_layout_also_fails - the heaviest layout's binding check and utilisation.
        /// </summary>
        public static string HeaviestLayoutFailsToo(HeaviestLayoutFailure heaviest)
        {
            return $"The heaviest layout in the search fails {heaviest.BindingCheckName} too, " +
                $"η = {DisplayFormat.AsCoefficient(heaviest.Utilization)}.";
        }

        /// <summary>
        /// design_search_stalled_bounded_after_bound_improving_designs - the claim for a search that
        /// stopped after verifying a number of designs, none of which passed.
        /// </summary>
        public static string NoneOfTheFirstPassed(int verified)
        {
            // N0 groups thousands by the current culture with no decimals, e.g. 1234 becomes
            // "1,234".
            return $"None of the first {verified:N0} designs verified passed every active check, so the " +
                "search stopped there.";
        }

        /// <summary>design_search_no_pass_open_line_open_ended_range claim - names the searched range when there is one.</summary>
        private static string Claim(SearchedSizeRange range)
        {
            // A null range means no size range was searched, so the claim cannot name one.
            return range == null
                ? $"{NoLayoutInTheSearch}"
                : $"{NoSectionInRangeFound(SizeRange(range))}";
        }

        /// <summary>
        /// design_stalled_lever_prefer_plausible_size_only - widen the width when the closest
        /// candidate sits on the cap and the width was searched, otherwise widen the range.
        /// </summary>
        private static string Lever(SearchedSizeRange range, ClosestCandidate closest)
        {
            // A null closest candidate counts as not on the cap.
            var onTheCap = closest?.OnTheCap != null;
            var widthCap = range?.Width != null;
            // A width lever needs both a closest candidate on the slenderness cap and a searched
            // width axis. Any other non-null range gets the general range lever, and only a null
            // range falls through to the larger-section advice.
            return (onTheCap, widthCap, range) switch
            {
                (true, true, _) => $"{WidenTheWidthRange}",
                (_, _, not null) => $"{WidenTheRange}",
                _ => TryALargerSection,
            };
        }

        /// <summary>design_search_no_pass_progress: tried/passing, passing omitted while it is zero.</summary>
        public static string TriedAndPassing(int tried, int passing)
        {
            // Zero or negative passing hides the second half, giving "1,200 tried" rather than
            // "1,200 tried, 0 pass".
            return passing <= 0
                ? $"{tried:N0} {Tried}"
                : $"{tried:N0} {Tried}, {passing:N0} {Pass}";
        }

        /// <summary>
        /// design_proposal_applied_sketch2d / design_proposal_applied_detailing_snackbar. A proposal that
        /// resized the section confirms the change (From -> To mm); one that stayed at the same size
        /// keeps the long-standing confirmation line.
        /// </summary>
        public static string ProposalApplied(SectionResize resize)
        {
            // A null resize means the section size did not change, so no From → To is shown.
            return resize is null
                ? ProposalAppliedAtTheSameSize
                : $"Section {resize.From} → {resize.To} mm and its reinforcement applied - press Ctrl+Z to undo";
        }

        /// <summary>
        /// Each Missing pairs what is absent with what the engineer must do before a design can
        /// run.
        /// </summary>
        public static RateResolution.Missing NoConcreteCo2Default(string concreteGrade)
        {
            return new RateResolution.Missing($"No published CO₂ figure for grade {concreteGrade}.", "Add your own concrete and enter its CO₂ figure to run a design.");
        }

        public static RateResolution.Missing NoSeededSteelCost(string steelGrade)
        {
            return new RateResolution.Missing($"No seeded steel cost for grade {steelGrade}.", "Enter a custom steel cost to run a design.");
        }

        public static RateResolution.Missing NoIndicativeConcretePrice(string concreteGrade)
        {
            return new RateResolution.Missing($"No indicative concrete price for grade {concreteGrade}.", "Enter your own price to run a design.");
        }

        // A zero or a null is a procurement reading the engineer never entered.
        public static RateResolution.Missing NoPriceOnTheActiveConcreteRate(string rowName)
        {
            return new RateResolution.Missing($"No price on the concrete rate in use ({rowName}).", "Enter one above 0 to run a design.");
        }

        public static RateResolution.Missing NoCo2OnTheActiveConcreteRate(string rowName)
        {
            return new RateResolution.Missing($"No CO₂ figure on the concrete rate in use ({rowName}).", "Enter one above 0 to run a design.");
        }

        /// <summary>
        /// Created once and shared by every caller, unlike the per-grade factories above, which
        /// build a new Missing on each call.
        /// </summary>
        public static RateResolution.Missing NoCustomSteelCost { get; } =
            new("No custom steel cost entered.", "Enter one above 0 to run a design.");

        public static RateResolution.Missing NoCustomSteelCo2 { get; } =
            new("No custom steel CO₂ figure entered.", "Enter one above 0 to run a design.");

        /// <summary>strat_c4_caption_line_quoted_for_another_grade - shown before the engineer has to run a design to find out.</summary>
        public static string QuoteIsForAnotherGrade(string quotedFor, string concreteGrade)
        {
            return $"This figure was quoted for {quotedFor}; the project is {concreteGrade}. " +
                "Re-quote for the project grade or pick a published row.";
        }

        /// <summary>A saved design objective this build does not recognise.</summary>
        public static string UnreadableObjectivePreference(string rejectedKey)
        {
            // The rejected key is quoted as saved so the engineer can recognise it.
            return $"Your saved design objective ('{rejectedKey}') is not one this build offers. " +
                $"It has been replaced by the default objective.";
        }

        /// <summary>
        /// A saved trade-off ranking is no longer offered; the first of its two quantities is used instead.
        /// </summary>
        public static string RetiredTradeOffPreference(DesignObjective rankedBy)
        {
            return "The trade-off ranking you saved is no longer offered. " +
                $"{DesignObjectiveCopy.For(rankedBy)}, the first of its two quantities, takes its place.";
        }

        /// <summary>
        /// A saved search method that is retired ("NSGA-II", "SPEA2" or "Grid") is named; an unknown key
        /// is quoted. Either way every run uses the genetic algorithm.
        /// </summary>
        public static string RetiredSearchMethodPreference(string savedKey)
        {
            // A recognised retired key is named in its display form, while any other key is quoted
            // back verbatim.
            var retired = RetiredSearchMethodName(savedKey);
            // The algorithm name is lower-cased because it falls mid-sentence.
            return (retired != null
                ? $"Your saved search method, {retired}, is no longer offered."
                : $"Your saved search method ('{savedKey}') is not one this build offers.") +
                $" Every run uses the {GeneticAlgorithm.Default.Name.ToLowerInvariant()}.";
        }

        /// <summary>
        /// The old family name for a retired key; null for anything unrecognised.
        /// </summary>
        private static string? RetiredSearchMethodName(string savedKey) => savedKey switch
        {
            "NSGA-II" => "NSGA-II",
            "SPEA2" => "SPEA2",
            "Grid" => "Exhaustive grid",
            _ => null,
        };
    }
}
