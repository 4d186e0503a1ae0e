/*
 * Turns one section genome into a scored candidate through Score.
 */
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

public interface ISectionFitness {
    ScoredCandidate Score(SectionGenome genome);
}
