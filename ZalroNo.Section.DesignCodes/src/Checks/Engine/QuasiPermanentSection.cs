/*
 * Represents the quasi-permanent section state as one of three cases: as built, long-term with a
 * section and stiffness, or waiting on a missing input. The private constructor permits no other
 * cases.
 */
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record QuasiPermanentSection
{
    private QuasiPermanentSection()
    {
    }

    public sealed record AsBuilt : QuasiPermanentSection;

    public sealed record LongTerm(ConcreteSection Section, ConcreteStiffness.LongTerm Stiffness)
        : QuasiPermanentSection;

    public sealed record Waiting(MissingInputReason Reason) : QuasiPermanentSection;
}
