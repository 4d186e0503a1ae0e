namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Why a candidate member name is not accepted: it is blank, or another
/// member of the project already carries it. Its constructor is private, so
/// no other kind of refusal can be made.
/// </summary>
public abstract record MemberNameRefusal
{
    /// <summary>
    /// Private, so Blank and Taken are the only refusals that can exist; a switch over those two
    /// covers every case.
    /// </summary>
    private MemberNameRefusal()
    {
    }

    /// <summary>The candidate is blank: no member can be anonymous.</summary>
    public sealed record Blank : MemberNameRefusal;

    /// <summary>The candidate would duplicate the Name another member already has.</summary>
    /// <param name="HeldAs">the spelling the other member already has.</param>
    public sealed record Taken(string HeldAs) : MemberNameRefusal;
}
