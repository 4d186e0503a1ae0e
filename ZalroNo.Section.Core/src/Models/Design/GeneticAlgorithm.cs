/*
 * Describes a genetic-algorithm search method as an immutable record whose two required settings
 * are range-checked in their init accessors, so bad values throw at construction. Ends stamps a
 * finished run with this method, its seed and how it ended. Default uses 10 stall generations and
 * a 0.45 comparison probability.
 */
using System;

namespace ZalroNo.Section.Core.Models.Design
{
    public sealed record GeneticAlgorithm()
    {
        private const double RecommendedObjectiveComparisons = 0.45;
        private const int DefaultStallGenerations = 10;

        private readonly int _stallGenerations;
        private readonly double _objectiveComparisonProbability;

        public string Key => "GA";

        public string Name => "Genetic algorithm";

        public required int StallGenerations
        {
            get => _stallGenerations;
            init
            {
                // Zero and negatives throw, so 1 is the smallest accepted stall.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "A stall spans at least one generation.");
                _stallGenerations = value;
            }
        }

        public required double ObjectiveComparisonProbability
        {
            get => _objectiveComparisonProbability;
            init
            {
                // The negated range test also rejects NaN, which fails both comparisons.
                if (!(value >= 0d && value <= 1d))
                    throw new ArgumentOutOfRangeException(nameof(value), value, "P_f is a probability: how often cost decides, from 0 to 1.");
                _objectiveComparisonProbability = value;
            }
        }

        /// <summary>
        /// Stores this instance itself as the run's Method.
        /// </summary>
        public SearchRun Ends(SearchEnded ended, int seed)
            => new SearchRun { Method = this, Seed = seed, Ended = ended };

        public static GeneticAlgorithm Default { get; } = new GeneticAlgorithm
        {
            StallGenerations = DefaultStallGenerations,
            ObjectiveComparisonProbability = RecommendedObjectiveComparisons,
        };
    }
}
