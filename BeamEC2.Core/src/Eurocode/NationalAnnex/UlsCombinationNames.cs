namespace BeamEC2.Core.Eurocode.NationalAnnex;

/// <summary>
/// Names of ultimate limit state (ULS) load combinations as defined in the Swedish NAs for Eurocode 2:
/// - BFS 2024:6
/// - EKS 11
/// - EKS 12
/// </summary>
/// <param name="Equ">E.g., "6.10"</param>
/// <param name="Str610a">E.g., "6.10a"</param>
/// <param name="Str610b">E.g., "6.10b"</param>
/// <param name="StrPair">E.g., "6.10a/b"</param>
/// <param name="Acc">E.g., "6.11"</param>
public record UlsCombinationNames(string Equ, string Str610a, string Str610b, string StrPair, string Acc)
{
    /// <summary>
    /// Names according to EKS 11.
    /// </summary>
    public static UlsCombinationNames Eurocode { get; } = new("6.10", "6.10a", "6.10b", "6.10a/b", "6.11");

    /// <summary>
    /// Names according to BFS 2024:6.
    /// </summary>
    public static UlsCombinationNames Bfs2024_6 { get; } = new("LK3", "LK2 (6.10a)", "LK1 (6.10b)", "LK1/LK2", "LK5");

    /// <summary>
    /// Envelope names are built from the base names, so they follow whichever naming set is chosen.
    /// </summary>
    public string EquEnvelope => $"Envelope {Equ}";
    public string StrEnvelope => $"Envelope {StrPair}";
    public string AccEnvelope => $"Envelope {Acc}";

    public string EquLabel => $"{Equ} (EQU)";
    /// <summary>
    /// The STR label uses the pair name, because 6.10a and 6.10b are reported together.
    /// </summary>
    public string StrLabel => $"{StrPair} (STR)";
    public string AccLabel => $"{Acc} (Exceptional)";
}
