/*
 * Names the reasons no combination of actions could be formed for an equation, as a closed set of
 * six nested record cases. Callers branch on a reason through Match, which calls the one delegate
 * that belongs to that case and returns its result. No other code path or state is involved.
 */
using System;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
/// Why a combination of actions could not be formed for an equation.
/// </summary>
public abstract record NothingToCombine
{
    /// <summary>
    /// With the constructor private, only the nested records can derive from this type, so the six
    /// cases are the full set that Match must cover.
    /// </summary>
    private NothingToCombine()
    {
    }

    /// <summary>
    /// Match needs a delegate for every case, so a caller cannot skip one. Adding a case means
    /// adding a parameter here, which breaks every caller until it handles the new reason.
    /// </summary>
    public abstract T Match<T>(
        Func<T> noPermanentLoad,
        Func<T> noVariableLoad,
        Func<T> noPermanentOrVariableLoad,
        Func<T> noAccidentalLoad,
        Func<T> everyFrequentValueIsZero,
        Func<T> everyQuasiPermanentValueIsZero);

    /// <summary>
    /// None of the cases carries data, so two instances of the same case compare equal under record
    /// equality.
    /// </summary>
    public sealed record NoPermanentLoad : NothingToCombine
    {
        /// <summary>
        /// Only the matching delegate is invoked; the other five are never called.
        /// </summary>
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => noPermanentLoad();
    }

    public sealed record NoVariableLoad : NothingToCombine
    {
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => noVariableLoad();
    }

    public sealed record NoPermanentOrVariableLoad : NothingToCombine
    {
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => noPermanentOrVariableLoad();
    }

    public sealed record NoAccidentalLoad : NothingToCombine
    {
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => noAccidentalLoad();
    }

    public sealed record EveryFrequentValueIsZero : NothingToCombine
    {
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => everyFrequentValueIsZero();
    }

    public sealed record EveryQuasiPermanentValueIsZero : NothingToCombine
    {
        public override T Match<T>(
            Func<T> noPermanentLoad, Func<T> noVariableLoad, Func<T> noPermanentOrVariableLoad,
            Func<T> noAccidentalLoad, Func<T> everyFrequentValueIsZero, Func<T> everyQuasiPermanentValueIsZero) => everyQuasiPermanentValueIsZero();
    }
}
