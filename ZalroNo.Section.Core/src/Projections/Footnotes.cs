using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     The footnote key a row's remark marks resolve against, and the resolution itself. <see cref="Numbered" /> is in
///     mark order - the result card's footer and the report's footnote list read it in the order a reviewer meets the
///     marks, not the order the checks ran.
/// </summary>
public sealed record Footnotes
{
	public static Footnotes None { get; } = new(ImmutableArray<(string Identity, Footnote Note)>.Empty);

	private Footnotes(ImmutableArray<(string Identity, Footnote Note)> all) => All = all;

	private ImmutableArray<(string Identity, Footnote Note)> All { get; }

	public ImmutableArray<Footnote> Numbered => All.Select(static entry => entry.Note).ToArray()
												   .ToImmutableArray();

	public static Footnotes Governing(DesignCheckResult? governing) =>
		governing is null ? None : None.With(governing);

	public Footnotes With(DesignCheckResult check)
	{
		ArgumentNullException.ThrowIfNull(check);

		var builder = All.ToBuilder();

		foreach (var note in ResultText.Notes(check))
		{
			var identity = ResultText.NoteText(note);

			// Notes are keyed by their text, so a note shared by several checks keeps the first
			// mark it got and is listed once.
			if (builder.Any(entry => entry.Identity == identity))
				continue;

			// The mark is numbered from the entry count, so numbering continues across successive
			// With calls. A second check's new note after two existing ones gets number 3.
			builder.Add((identity, new Footnote(ResultText.NoteMark(builder.Count + 1, note.Severity),
				ResultText.NoteWord(note.Severity), note.Text)));
		}

		return new Footnotes(builder.ToImmutable());
	}

	public ImmutableArray<Footnote> Of(DesignCheckResult check)
	{
		ArgumentNullException.ThrowIfNull(check);

		// Every note of this check must already have been added through With, or First throws
		// InvalidOperationException.
		return ResultText.Notes(check)
						 .Select(note => All.First(entry => entry.Identity == ResultText.NoteText(note)).Note)
						 .ToArray()
						 .ToImmutableArray();
	}

	public static string? Marks(ImmutableArray<Footnote> notes) =>
		notes.IsEmpty ? null : string.Join(",", notes.Select(static note => note.Mark));
}
