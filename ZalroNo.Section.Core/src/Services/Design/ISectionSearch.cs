/*
 * Searches a context and yields its scored candidates as a sequence.
 */
using System.Collections.Generic;

namespace ZalroNo.Section.Core.Services.Design;

public interface ISectionSearch {
    IEnumerable<ScoredCandidate> Search(SectionSearchContext context);
}
