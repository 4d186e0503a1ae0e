using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

// A grade in the searchable catalogue, with the material's own domain prior ready to rank by.
public sealed record GradeCandidate(GradeChoice Choice, double DomainPrior, bool IsSuperseded);
