/*
 * Holds a single flag recording whether the linked check fails.
 */
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

#region The badge's navigation
public sealed record GoverningLink(bool Fails);
#endregion
