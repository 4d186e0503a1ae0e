/*
 * Holds one window-tree check outcome: success flag, stage and detail text.
 */
namespace ZalroNo.Section.Core.SelfCheck;

public sealed record WindowTreeAnswer(bool Ok, string Stage, string Detail);
