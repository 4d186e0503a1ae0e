using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One radio of the grade tabs: a concrete strength, standard or not.</summary>
public sealed record ConcreteGradeOption(ConcreteGrade Grade, bool IsSelected) : IChoiceOption
{
    /// <summary>The strength alone: the automation names the class, the tabs say so already.</summary>
    public string Label => Grade.Name;
}

/// <summary>One radio of a choice with no standard behind it: a value and what it says.</summary>
public sealed record BandChoice(string Value, string Label)
{
    /// <summary>The label alone: the automation names the radio, the tabs say what it chooses.</summary>
    public string AccessibleName => Label;
}
