using System;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A member's assumptions screen: its own <see cref="IEditableState"/>, with the strut angle and the
/// two design parameters beside it, all bound to it.
/// </summary>
public sealed class MemberAssumptions : IDisposable
{
    private readonly Action<EditDescriptor, Func<PrecastMember, PrecastMember>> _edit;
    private readonly AssumptionsState _state;
    private PrecastMember _member;
    private PrecastBasis _basis;

    internal MemberAssumptions(
        PrecastMember member,
        PrecastBasis basis,
        Action<EditDescriptor, Func<PrecastMember, PrecastMember>> edit)
    {
        _edit = edit;
        _member = member;
        _basis = basis;
        // The state hands each edit to Take.
        _state = new AssumptionsState(member.Profile(basis), Take);

        StrutAngle = new StrutAngleEditorViewModel(_state);
        WebFlangeShear = new WebFlangeShearAssumptionsEditorViewModel(_state) { FlangeGradeToolTip = null };
        WebShearMethod = new HollowCoreWebShearMethodEditorViewModel(_state);
    }

    /// <summary>θ, the strut angle.</summary>
    public StrutAngleEditorViewModel StrutAngle { get; }

    /// <summary>The shear assumptions where the web and a flange meet.</summary>
    public WebFlangeShearAssumptionsEditorViewModel WebFlangeShear { get; }

    /// <summary>The shear strength method the results apply.</summary>
    public HollowCoreWebShearMethodEditorViewModel WebShearMethod { get; }

    /// <summary>
    /// Shows these assumptions of this member under this basis, unless both are unchanged.
    /// </summary>
    internal void Show(PrecastMember member, PrecastBasis basis)
    {
        // The member is compared by reference but the basis by value, so a new member instance
        // with equal values is still shown again.
        if (ReferenceEquals(member, _member) && Equals(basis, _basis)) return;
        _member = member;
        _basis = basis;
        _state.Show(member.Profile(basis));
    }

    /// <summary>
    /// A design-check row carrying these assumptions, so the Results table edits them inline.
    /// </summary>
    internal ViewModels.Results.DesignCheckRowViewModel RowOf(DesignCheckResult check) => ViewModels.Results.DesignCheckRowViewModel.Hosting(
        check,
        StrutAngle,
        WebFlangeShear,
        WebShearMethod);

    /// <summary>
    /// Applies an edit from the state. Returns true only when it changes the member, and false when
    /// the result equals the current one.
    /// </summary>
    private bool Take(EditDescriptor edit, AssumptionsEdit taken)
    {
        var member = Result(_member);
        if (member == _member) return false;
        // The transform is passed on instead of the computed member, so it applies to whatever
        // member it is given.
        _edit(edit, Result);
        // The basis is unchanged, but the member is a new value, so Show refreshes the state.
        Show(member, _basis);
        return true;

        PrecastMember Result(PrecastMember member)
        {
            // A null Stirrups keeps the section as it is; otherwise only its stirrups are
            // replaced.
            return member with
            {
                CotTheta = taken.CotTheta,
                CotThetaF = taken.CotThetaF,
                HollowCoreWebShearMethod = taken.HollowCoreWebShearMethod,
                Section = taken.Stirrups is null ? member.Section : member.Section with { Stirrups = taken.Stirrups },
            };
        }
    }

    public void Dispose()
    {
        StrutAngle.Dispose();
        WebFlangeShear.Dispose();
        WebShearMethod.Dispose();
        _state.Dispose();
    }
}
