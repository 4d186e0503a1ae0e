/*
 * Record naming the file path of a resumed precast element.
 */
namespace ZalroNo.Section.Core.State;

public sealed record ResumedPrecastElement(string FilePath);
