using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The calculation-note texts for results read out of a prestress stage, worded
/// after the loads the stage is stated under (<see cref="PrestressStatedUnder"/>)
/// and the structure it is applied to (<see cref="PrestressAppliedTo"/>).
/// </summary>
public static class PrestressStatedUnderCopy
{
    /// <summary>
    /// The note for the concrete strain at the strand: under the prestress alone,
    /// or under the prestress and the transfer combination.
    /// </summary>
    public static string ConcreteStrainAtTheStrand(PrestressStatedUnder statedUnder, PrestressAppliedTo appliedTo)
    {
        // There is no discard arm, so a PrestressStatedUnder state without an arm here throws
        // SwitchExpressionException at run time. The combination goes unnamed in this note;
        // TransferCombinationNamed gives its name as a separate note.
        return statedUnder switch
        {
            PrestressStatedUnder.PrestressAlone   => PrestressAlone("strand", appliedTo),
            PrestressStatedUnder.UnderCombination =>
                $"Concrete strain at the strand under the prestress and the transfer combination" +
                $"{OnTheSection(appliedTo)}, compression positive."
        };
    }

    /// <summary>
    /// The note naming the transfer combination, or <c>null</c> where the prestress
    /// is stated alone and there is no combination to name.
    /// </summary>
    public static string? TransferCombinationNamed(PrestressStatedUnder statedUnder) =>
        statedUnder switch
        {
            PrestressStatedUnder.PrestressAlone        => null,
            PrestressStatedUnder.UnderCombination over => $"The transfer combination is load combination '{over.Name}'."
        };

    /// <summary>
    /// The note for the concrete strain at the tendon: under the prestress alone,
    /// or under the prestress and the named load combination.
    /// </summary>
    public static string ConcreteStrainAtTheTendon(PrestressStatedUnder statedUnder, PrestressAppliedTo appliedTo)
    {
        // Unlike the strand note, this one puts the combination's name in the text itself.
        return statedUnder switch
        {
            PrestressStatedUnder.PrestressAlone        => PrestressAlone("tendon", appliedTo),
            PrestressStatedUnder.UnderCombination over =>
                $"Concrete strain at the tendon under the prestress and load combination " +
                $"'{over.Name}'{OnTheSection(appliedTo)}, compression positive."
        };
    }

    /// <summary>
    /// The note for the net section: the concrete less its bonded strands, with the
    /// bars at the modular ratio where <paramref name="countsBars"/> is set.
    /// </summary>
    public static string NetSection(bool countsBars, PrestressAppliedTo appliedTo) =>
        "Net section: the concrete less its bonded strands" +
        (countsBars ? ", the bars at $E_{\\mathrm{s}}/E_{\\mathrm{cm}}$" : "") +
        OnTheSection(appliedTo) + ".";

    /// <summary>
    /// The strand and tendon notes share this, so their prestress-alone wording differs only in the
    /// steel named. OnTheSection also has no discard arm, so a new PrestressAppliedTo value throws
    /// until it gets one.
    /// </summary>
    private static string PrestressAlone(string steel, PrestressAppliedTo appliedTo) =>
        $"Concrete strain at the {steel} under the prestress alone" + OnTheSection(appliedTo) + ", compression positive.";

    /// <summary>
    /// The tail that names the structure the result was evaluated on; empty for the
    /// section itself. See <see cref="PrestressAppliedTo"/>.
    /// </summary>
    private static string OnTheSection(PrestressAppliedTo appliedTo) => appliedTo switch
    {
        PrestressAppliedTo.ThisSection                 => "",
        PrestressAppliedTo.ThisSectionWithItsDuctsOpen => ", with the tendon ducts open",
        PrestressAppliedTo.ThePrecastBeforeItsTopping  => ", on the slab before its topping was cast"
    };
}
