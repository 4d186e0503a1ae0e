namespace ZalroNo.Section.Core.State;

/// <summary>How a held boundary stands against the rings a traced drawing fixed.</summary>
public enum TracedDrawingStanding
{
    AsImported,
    Edited,
}
