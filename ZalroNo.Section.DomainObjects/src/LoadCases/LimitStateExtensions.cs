/*
 * Sorts LimitState values into SLS and ULS groups, gives each a short label and name prefix, and
 * tests whether free text names a state. IsStatedBy uses NamePrefix, so the two must agree on each
 * state's prefix.
 */
namespace ZalroNo.Section.DomainObjects.LoadCases;

public static class LimitStateExtensions {
    public static bool IsSls(this LimitState ls) =>
        ls is LimitState.SLS_Characteristic
           or LimitState.SLS_Frequent
           or LimitState.SLS_QuasiPermanent;

    public static bool IsUls(this LimitState ls) => ls is LimitState.ULS or LimitState.EQU;

    public static string DisplayName(this LimitState ls) => ls switch {
        LimitState.ULS => "ULS",
        LimitState.EQU => "EQU",
        LimitState.SLS_Characteristic => "SLS (Char.)",
        LimitState.SLS_Frequent => "SLS (Freq.)",
        LimitState.SLS_QuasiPermanent => "SLS (QP)",
        LimitState.ACC => "ACC",
    };

    /// <summary>
    /// Splits the name on spaces and punctuation and matches whole words, ignoring case. For
    /// example, "SLS-Freq 1" splits into SLS, Freq and 1, which states SLS_Frequent but not
    /// SLS_Characteristic.
    /// </summary>
    public static bool IsStatedBy(this LimitState ls, string name) {
        var words = name.Split([' ', '-', '(', ')', '_', '.', ','], StringSplitOptions.RemoveEmptyEntries);

        // The prefix must appear as a whole word, so "Char" alone never matches. ULS, EQU and ACC
        // need only the prefix.
        if (!Any([NamePrefix(ls)])) return false;

        return ls switch {
            LimitState.ULS or LimitState.EQU or LimitState.ACC => true,
            LimitState.SLS_Characteristic => Any(["Char", "Characteristic"]),
            LimitState.SLS_Frequent => Any(["Freq", "Frequent"]),
            LimitState.SLS_QuasiPermanent => Any(["QP", "Quasi"]),
        };

        bool Any(string[] any) => words.Any(w => any.Any(b => string.Equals(w, b, StringComparison.OrdinalIgnoreCase)));
    }

    public static string NamePrefix(this LimitState ls) => ls switch{
        LimitState.ULS => "ULS",
        LimitState.EQU => "EQU",
        LimitState.SLS_Characteristic or LimitState.SLS_Frequent or LimitState.SLS_QuasiPermanent => "SLS",
        LimitState.ACC => "ACC",
    };
}
