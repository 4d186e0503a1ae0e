namespace BeamEC2.WPF.ViewModels.Material;

/// <summary>
/// Checks a number typed into an output row before it becomes a model value.
/// </summary>
public static class ModelValidator
{
    /// <summary>
    /// The converted value, or null when the number is not finite or is negative: lengths and
    /// factors entered here are never below zero.
    /// </summary>
    public static T? ValidateValue<T>(double value, Func<double, T> convert) where T : struct
        => double.IsFinite(value) && value >= 0 ? convert(value) : null;
}
