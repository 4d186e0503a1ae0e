/*
 * Closed record hierarchy whose private constructor admits only nested subtypes; Roots returns a
 * solved state's walk.
 */
using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.Expressions;

public abstract record PopupVerification
{
    private PopupVerification() { }

    public sealed record SolvedState(IReadOnlyList<Expr> Walk, string Heading) : PopupVerification;

    public IReadOnlyList<Expr> Roots => this switch
    {
        SolvedState { Walk: var w } => w,
    };
}
