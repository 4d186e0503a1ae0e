/*
 * Classifies a LoadAction through Match, which takes one positional handler per variant in the
 * order Permanent, Accidental, Imposed, Snow, Wind, Temperature, Custom. Each handler ignores its
 * argument and returns a constant.
 */
namespace ZalroNo.Section.DomainObjects.LoadCases;

using System.Collections.Immutable;

public static class LoadActionExtensions
{
    /// <summary>
    /// Custom has no load type of its own and is counted as Q.
    /// </summary>
    public static LoadType Type(this LoadAction action) =>
        action.Match<LoadType>(
            _ => LoadType.G,  // Permanent
            _ => LoadType.A,  // Accidental
            _ => LoadType.Q,  // Imposed
            _ => LoadType.S,  // Snow
            _ => LoadType.W,  // Wind
            _ => LoadType.T,  // Temperature
            _ => LoadType.Q);  // Custom

    /// <summary>
    /// Custom returns null, even though its Type is Q.
    /// </summary>
    public static string? ActionSymbol(this LoadAction action) =>
        action.Match<string?>(
            _ => "G",
            _ => "A",
            _ => "Q",
            _ => "S",
            _ => "W",
            _ => "T",
            _ => null);

    /// <summary>
    /// Only Permanent and Accidental are not variable.
    /// </summary>
    public static bool IsVariable(this LoadAction action) =>
        action.Match(
            _ => false,
            _ => false,
            _ => true,
            _ => true,
            _ => true,
            _ => true,
            _ => true);
}
