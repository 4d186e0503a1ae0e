using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The wording the whole screen uses for a <see cref="LoadingCondition"/>, once.
/// </summary>
public static class LoadingConditionCopy
{
    public const string Header = "Loading condition";

    public const string SlabAlone = "I (slab alone)";

    public const string Composite = "II (composite)";

    /// <summary>
    /// There is no default arm, so a condition outside these two throws at runtime.
    /// </summary>
    public static string Of(LoadingCondition condition) => condition switch
    {
        LoadingCondition.SlabAlone => SlabAlone,
        LoadingCondition.Composite => Composite
    };
}
