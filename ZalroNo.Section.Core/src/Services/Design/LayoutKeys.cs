/*
 * Bundles two strings into one immutable value that is equal to another only when both strings
 * match.
 */
namespace ZalroNo.Section.Core.Services.Design;

public readonly record struct LayoutKeys(string Layout, string OverTheSameBars);
