using System.ComponentModel;

using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// One attempt to change the document that the session refused — <paramref name="Edit"/> is what was asked for, and
/// <paramref name="Reason"/> is why it cannot be done right now (<see cref="IEditPermission.RefusalReason"/>). Handed back by <see cref="EditGate.Refusals"/> for a caller that
/// needs to know a specific edit was refused rather than only that the answer is no.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public readonly record struct RefusedEdit(EditDescriptor Edit, string Reason);
