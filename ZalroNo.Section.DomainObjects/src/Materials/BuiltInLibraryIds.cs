namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The well-known identifiers of the built-in material sources. User-created sources use generated ids, never these.
/// </summary>
public static class BuiltInLibraryIds
{
    /// <summary>EN 1992-1-1 (Eurocode 2), the baseline European standard.</summary>
    public const string Eurocode = "eurocode-en-1992-1-1";

    /// <summary>The Swedish Nybyggnadsregler 1988.</summary>
    public const string Nybyggnadsregler1988 = "nr-1988";

    /// <summary>
    /// Boverkets konstruktionsregler BKR 94.
    /// </summary>
    public const string Bkr94 = "bkr-94";

    /// <summary>
    /// Boverkets konstruktionsregler BKR, BFS 2004:9.
    /// </summary>
    public const string Bkr2004 = "bkr-bfs-2004-9";

    /// <summary>
    /// The Swedish standard SS 137003.
    /// </summary>
    public const string SwedishSS137003 = "swedish-ss-137003";

    /// <summary>The Eurocode reinforcement sources.</summary>
    public const string EurocodeReinforcement = "eurocode-en-1992-1-1-reinforcement";

    /// <summary>The Swedish standard SS-EN 10080 for reinforcing steel.</summary>
    public const string SwedishSsEn10080 = "ss-en-10080";

    /// <summary>The BBK 04 reinforcement sources.</summary>
    public const string Bbk04Reinforcement = "bbk-04-reinforcement";

    /// <summary>The Swedish Nybyggnadsregler 1988 reinforcement sources.</summary>
    public const string Nr1988Reinforcement = "nr-1988-reinforcement";
}
