namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What is needed to run the posture again for the same member — which
/// resolves the method card's choice by running it, and keeps unchanged
/// input and unchanged composition reproducing the same result. Carried in
/// the claim and there only: this line's headline no longer carries the
/// click.
/// </summary>
public sealed record DesignRunReproduction(
    Core.Models.Design.GeneticAlgorithm Method,
    int Seed);
