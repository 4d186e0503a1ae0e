namespace ZalroNo.Section.Core.Projections
{
    // One side of the envelope within a single arc: Start and End are inclusive indices into the curve.
    public sealed record EnvelopeBranchRun(EnvelopeBranch Branch, int Start, int End);
}
