/*
 * Wraps one double as a score; record equality compares it by value.
 */
namespace ZalroNo.Section.Core.Models.Design;

public sealed record CandidateScore(
    double Value);
