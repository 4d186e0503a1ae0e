using System;


namespace ZalroNo.Section.Core.AI;

/// <summary>
/// A single message shown in the AI chat thread.
/// </summary>
public sealed record ChatMessage(ChatRole Role, string Content, DateTime Timestamp, bool IsStreaming = false);
