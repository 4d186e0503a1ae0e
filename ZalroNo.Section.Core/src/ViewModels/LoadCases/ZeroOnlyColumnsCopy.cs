namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The wording of the notice strip the zero-hiding toggles report through —
/// kept apart from the view so every sentence the user sees is exercised
/// headless.
/// </summary>
public static class ZeroOnlyColumnsCopy
{
    /// <summary>
    /// The text is appended as passed; InEveryLoad("T") gives "T zero in every load".
    /// </summary>
    public static string InEveryLoad(string components)
        => $"{components} zero in every load";

    public static string InEveryCombination(string components)
        => $"{components} zero in every combination";

    /// <summary>The button's label names the state it flips to.</summary>
    public static string ToggleLabel(bool shown) => shown ? "Hide" : "Show anyway";
}
