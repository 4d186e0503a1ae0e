/*
 * Three closed outcomes: uncracked, cracked, or cracked under a case string.
 */
namespace ZalroNo.Section.Core.MemberEngine;

public abstract record ReadCrack
{
    private ReadCrack() { }

    public sealed record Uncracked() : ReadCrack;

    public sealed record Cracked() : ReadCrack;

    public sealed record CrackedUnder(string Case) : ReadCrack;
}
