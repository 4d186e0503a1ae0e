using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// Shared screen-layer orchestration put behind a grade deletion's
/// <b>Undo</b> action. Announces the removal with an Undo affordance; the Undo re-inserts the
/// doomed grade through <c>restore</c>, re-selects it, and announces the restore (or that it
/// could not be restored).
/// </summary>
internal static class UndoableGradeDeletion
{
	public static void Announce<TEntry>(
		IToastService? toasts,
		string gradeName,
		GradeRemoval<TEntry> removal,
		Func<LibraryEdit<TEntry>?> restore,
		Action reselect)
		where TEntry : notnull
	{
		var (removedText, removedKind) = GradeLibraryNotice.ForRemovedGrade(gradeName, removal.Saved, removal.WasOnDisk);
		// With no toast service nothing is shown and no Undo is offered, so the deletion simply
		// stands.
		toasts?.Show(removedText, new ToastAction("Undo", () =>
		{
			// A null edit from restore means the grade was not re-inserted, so reselect and the
			// restored notice are skipped.
			if (restore() is not { } restored)
			{
				toasts?.Show(GradeLibraryCopy.CouldNotBeRestored(gradeName), ToastType.Error);
				return;
			}

			reselect();
			var (restoredText, restoredKind) = GradeLibraryNotice.ForRestoredGrade(gradeName, restored.Saved);
			toasts?.Show(restoredText, restoredKind);
		}), removedKind);
	}
}
