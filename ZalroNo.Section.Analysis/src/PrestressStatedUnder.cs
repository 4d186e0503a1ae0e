using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// States whether prestress is given on its own or under a named load combination with its axial force and moments.
/// </summary>
public abstract record PrestressStatedUnder
{
    /// <summary>
    /// Private so only the nested records can derive, keeping the set of cases closed.
    /// </summary>
    private PrestressStatedUnder()
    {
    }

    public sealed record PrestressAlone : PrestressStatedUnder;
    
    public sealed record UnderCombination(string Name, Force N, Torque M_x, Torque M_y) : PrestressStatedUnder;
}
