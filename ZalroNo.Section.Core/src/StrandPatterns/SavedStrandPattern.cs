using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// A strand pattern the user has kept, by name, for applying to a section another time.
/// It holds the pattern's strands and their lay; where they are placed is decided when
/// the pattern is applied, and nothing else of the section it was taken from is kept.
/// 
/// <param name="Id">A unique id for this pattern</param>
/// <param name="Name">The name the user gave this pattern</param>
/// <param name="Note">A note the user wrote about this pattern; bounded to
/// <see cref="NoteLengthLimit" /> characters</param>
/// <param name="SavedFromSection">The name of the section this pattern was taken
/// from</param>
/// <param name="SavedFromSectionHeight_mm">The depth — mm — of the section this
/// pattern was taken from, or null when the section wasn't of a height kind read
/// standing apart (a complex section)</param>
/// <param name="Layout">The pattern's strands and their lay</param>
public sealed record SavedStrandPattern
{
    /// <summary>
    /// The Note setter rejects notes longer than this. A note of exactly 500 characters is accepted
    /// and one of 501 throws.
    /// </summary>
    public const int NoteLengthLimit = 500;

    private readonly string _name = "";
    /// <summary>
    /// This has no default, so a pattern built without a Note reads null.
    /// </summary>
    private readonly string? _note;
    private readonly string _savedFromSection = "";
    private readonly double? _savedFromSectionHeight_mm;
    //These are set once when the pattern is first saved to disk.
    private readonly Guid _id;
    private readonly DateOnly _savedOn;
    private readonly PrestressLayout _layout;

    //GUID, Time, Layout NOT setter-validated, can be anything
    public required Guid Id
    {
        get => _id;
        init => _id = value;
    }
    public required string Name
    {
        get => _name;
        // Whitespace-only or null names throw. An accepted name is stored exactly as given, with
        // no trimming.
        init => _name = string.IsNullOrWhiteSpace(value) is false
            ? value
            : throw new ArgumentException("A saved strand pattern is named.", nameof(Name));
    }
    public string? Note
    {
        get => _note;
        // A null note has a null Length, which is "not > 500", so null passes. Only a note longer
        // than the limit throws.
        init => _note = value?.Length is not > NoteLengthLimit ? value
            : throw new ArgumentException(
                $"A saved strand pattern's note is at most {NoteLengthLimit} characters.",
                nameof(Note));
    }
    public required string SavedFromSection
    {
        get => _savedFromSection;
        init => _savedFromSection = string.IsNullOrWhiteSpace(value) is false
            ? value
            : throw new ArgumentException("A saved strand pattern records the section it was saved from.",
                nameof(SavedFromSection));
    }
    public double? SavedFromSectionHeight_mm
    {
        get => _savedFromSectionHeight_mm;
        // Null means the height is unknown. Zero, negative and NaN depths throw, because none of
        // them is "> 0".
        init => _savedFromSectionHeight_mm = value is null or > 0 ? value
            : throw new ArgumentException(
                "A saved strand pattern's depth is a positive length.",
                nameof(SavedFromSectionHeight_mm));
    }
    public required DateOnly SavedOn
    {
        get => _savedOn;
        // Id, SavedOn and Layout accept any value. Only Name, Note, SavedFromSection and
        // SavedFromSectionHeight_mm check their input.
        init => _savedOn = value; 
    }
    public required PrestressLayout Layout
    {
        get => _layout;
        init => _layout = value;
    }
}
