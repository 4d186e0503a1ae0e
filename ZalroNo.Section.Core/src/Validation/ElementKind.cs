namespace ZalroNo.Section.Core.Validation;

/// <summary>
/// The kind of reinforcement piece placed in a section.
/// </summary>
public enum ElementKind
{
    Rebar,
    Strand,
    Duct,
    Link,
}
