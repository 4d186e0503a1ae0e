using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Decides whether an edit is allowed: it asks <see cref="RefusalReason"/> and refuses the edit if that is not <c>null</c>. A refused edit
/// does not disappear — it lands in <see cref="Refusals"/>, so a caller that needs to know an edit was refused (rather than only that the answer is no) can hear about it.
/// </summary>
/// <param name="permission">Where refusal reasons come from — what to check to decide whether an edit is allowed.</param>
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class EditGate(IEditPermission permission)
{
    /// <summary>
    /// Every check reads the reason from this permission at the moment of the call, so the answer
    /// follows it as it changes.
    /// </summary>
    IEditPermission _permission = permission;

    /// <summary>
    /// Subscribers hear only refusals made after they subscribe; earlier refusals are not replayed.
    /// </summary>
    readonly Subject<RefusedEdit> _refusals = new();

    /// <summary>
    /// The permission's refusal reasons as they change (<see cref="IEditPermission.RefusalReasonChanges"/>).
    /// </summary>
    public IObservable<string> RefusalReasons => _permission.RefusalReasonChanges;

    /// <summary>
    /// Every attempted edit the document refused, in the order the attempts were made (<see cref="RefusedEdit"/>).
    /// </summary>
    public IObservable<RefusedEdit> Refusals => _refusals.AsObservable();

    /// <summary>
    /// The reason the document cannot be edited right now, or <c>null</c> when it can (<see cref="IEditPermission.RefusalReason"/>).
    /// </summary>
    public string? RefusalReason => _permission.RefusalReason;

    /// <summary>
    /// Decides whether <paramref name="edit"/> may go through against the document, and reports it on <see cref="Refusals"/> if not.
    /// </summary>
    public bool Admits(EditDescriptor edit)
    {
        // Read once, so the answer returned and the reason reported always agree, even if the
        // permission changes meanwhile.
        var reason = _permission.RefusalReason;

        if (reason is null)
            return true;

        // Subscribers hear of the refusal before the caller gets its false answer.
        _refusals.OnNext(new RefusedEdit(edit, reason));

        return false;
    }
}
