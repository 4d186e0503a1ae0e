namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Records a proposed edit on one slab layer that was not applied because the new geometry (after the
/// edit) would intersect one or more other layers.
///
/// What this means
/// - <see cref="LayerId"/> identifies the row in the caller's layer collection that the operation
///   targeted.
/// - <see cref="EditedField"/> is the canonical name of the property whose proposed edit was
///   rejected.
/// - <see cref="Message"/> is a human-readable explanation suitable for surfacing directly to a UI
///   status bar.
/// </summary>
/// <param name="LayerId">Identifier of the layer whose proposed edit was rejected.</param>
/// <param name="EditedField">Canonical mapped name of the rejected field (e.g. <c>"TopLevelMm"</c>).</param>
/// <param name="Message">Human-readable explanation of why the layer's overlap check failed.</param>
public record SlabLayerOverlapRejection(Guid LayerId, string EditedField, string Message);
