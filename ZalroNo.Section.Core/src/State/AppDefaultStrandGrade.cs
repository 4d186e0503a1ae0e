/*
 * Holds the strand grade the app uses by default, as one string.
 */
namespace ZalroNo.Section.Core.State;

public sealed record AppDefaultStrandGrade(string Grade);
