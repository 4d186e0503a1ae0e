namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>The precast settings currently in force.</summary>
public interface IPrecastSettingsService {
    /// <summary>
    /// The settings in force when read. This interface offers no change notice.
    /// </summary>
    PrecastSettings Current { get; }
}
