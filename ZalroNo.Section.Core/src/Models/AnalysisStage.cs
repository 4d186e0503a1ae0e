namespace ZalroNo.Section.Core.Models;

/// <summary>Which response the interaction curve is built from.</summary>
public enum AnalysisStage {
    /// <summary>Stage I: the gross, uncracked section.</summary>
    I = 0,

    /// <summary>Stage II: the cracked section, still elastic.</summary>
    II,

    /// <summary>Stage III: the ultimate capacity (ULS), the plastic response.</summary>
    III
}
