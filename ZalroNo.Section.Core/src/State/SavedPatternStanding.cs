namespace ZalroNo.Section.Core.State;

/// <summary>How a strand layout stands against the saved library pattern it came from.</summary>
public enum SavedPatternStanding
{
    AsSaved,
    AsSavedWithExtras,
    Modified,
    NoLongerInYourLibrary,
}
