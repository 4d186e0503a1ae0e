namespace ZalroNo.Section.DomainObjects.Materials;

// A standard designation together with the bond, ductility and forming of the reinforcement.
public sealed record RecognisedReinforcement(RecognisedDesignation Designation)
{
    public required BondType Bond { get; init; }

    public required DuctilityClass Ductility { get; init; }

    /// <summary>
    /// The forming alone decides how f_sck follows from f_yk; see ReinforcementForming.
    /// </summary>
    public required ReinforcementForming Forming { get; init; }
}
