namespace ZalroNo.Section.Member;

/// <summary>
/// The grout dead load of the joints between precast elements, per metre of component
/// length.
/// </summary>
public abstract record JointGrout
{
    /// <summary>
    /// Private so NotPrinted and Grouted remain the only cases.
    /// </summary>
    private JointGrout() { }

    /// <summary>No grout load is given.</summary>
    public sealed record NotPrinted : JointGrout;

    /// <summary>
    /// Grout dead load (kN/m per metre of component length).
    /// </summary>
    public sealed record Grouted(Double Downward_kNPerM) : JointGrout;
}
