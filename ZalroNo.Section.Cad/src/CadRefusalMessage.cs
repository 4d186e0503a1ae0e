using System;

namespace ZalroNo.Section.Cad;

/// <summary>
/// What a refusal says once it reaches a person.
/// </summary>
internal static class CadRefusalMessage
{
    private const string ParameterSuffix = " (Parameter '";

    /// <summary>
    /// <see cref="ArgumentException.Message"/> with the
    /// <see cref="ArgumentException.ParamName"/> suffix taken back off.
    /// </summary>
    public static string Of(ArgumentException ex)
    {
        // When ParamName is set, ArgumentException.Message ends with " (Parameter 'name')".
        // Cutting at the first ordinal match leaves only the reason.
        int cut = ex.Message.IndexOf(ParameterSuffix, StringComparison.Ordinal);
        if (cut >= 0)
            return ex.Message[..cut];
        return ex.Message;
    }
}
