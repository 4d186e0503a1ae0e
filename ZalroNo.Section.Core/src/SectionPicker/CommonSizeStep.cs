using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// A section size named as a whole number of centimetres, offered as one choice among the common
/// sizes.
/// </summary>
public sealed record CommonSizeStep(int Value_cm, bool IsSelected) : IChoiceOption
{
    /// <summary>
    /// The whole number of centimetres as written.
    /// </summary>
    public string Label => $"{Value_cm}";
}
