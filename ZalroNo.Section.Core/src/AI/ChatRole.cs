using System.Collections.Immutable;

namespace ZalroNo.Section.Core.AI;

/// <summary>Which party wrote a chat turn.</summary>
public enum ChatRole {
    /// <summary>
    /// User is the engineer's turn and Assistant the model's; Error marks a failed turn.
    /// </summary>
    User,
    Assistant,
    /// <summary>A failed turn, drawn as a message of its own.</summary>
    Error,
}
