namespace ZalroNo.Section.Analysis;

/// <summary>
/// Classifies which branch of the cracked section's behaviour a positive moment curvature lies on.
/// </summary>
public enum MomentCurvaturePhase
{
    /// <summary>No tensile fibre has reached its cracking strain; the section is uncracked.</summary>
    Uncracked,
    /// <summary>Cracked, with all reinforcement in its elastic range.</summary>
    CrackedElastic,
    /// <summary>Cracked, with at least one reinforcement fibre past the yield plateau.</summary>
    PostYield,
    /// <summary>Cracked, with a concrete fibre at or beyond its crushing strain.</summary>
    NearUltimate,
}
