using System;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// A typed, in-memory record describing a single inline-editor placement constraint
/// violation, so the UI layer can map each diagnostic to a specific piece and a
/// specific edited field.
/// </summary>
/// <remarks>
/// PieceId: which piece's placement was out of band. EditedField: the
/// inline-editor field name (e.g. "DeltaX", "Elevation"). Message: the diagnostic text
/// rendered by the desktop.
/// </remarks>
public record ReinforcementPlacementRejection(Guid PieceId, string EditedField, string Message);
