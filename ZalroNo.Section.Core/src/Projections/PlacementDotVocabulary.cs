using System.Collections.Immutable;

using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Whether a dot stands for one piece of steel or for a row the model treats as one.</summary>
public enum PlacementDotVocabulary {
    /// <summary>Conventional reinforcement: one dot per placed bar or tendon.</summary>
    DiscretePieces,

    /// <summary>A dot is a smeared layer area rather than a single piece.</summary>
    SmearedLayers,
}
