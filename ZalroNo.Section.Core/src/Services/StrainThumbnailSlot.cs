using ZalroNo.Section.Core.Visualization.StrainThumbnail;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Discriminated union describing the lifecycle state of a strain thumbnail slot.
/// </summary>
/// <remarks>
/// A slot can be <see cref="Empty"/>, <see cref="Reserved"/> (generation in flight)
/// or <see cref="Drawn"/> (data is ready for display).  The private constructor
/// closes the hierarchy to the nested states.
/// </remarks>
public abstract record StrainThumbnailSlot
{
    /// <summary>
    /// Only nested types can call this, so a switch over Empty, Reserved and Drawn covers every
    /// slot. Record equality also compares the runtime type, so Empty and Reserved never equal each
    /// other despite both having no members.
    /// </summary>
    private StrainThumbnailSlot()
    {
    }

    /// <summary>Slot has no thumbnail assigned.</summary>
    public sealed record Empty : StrainThumbnailSlot
    {
        /// <summary>Shared singleton instance — records are immutable.</summary>
        public static readonly Empty Instance = new();
    }

    /// <summary>Slot is reserved for an in-flight generation task.</summary>
    public sealed record Reserved : StrainThumbnailSlot
    {
        /// <summary>Shared singleton instance — records are immutable.</summary>
        public static readonly Reserved Instance = new();
    }

    /// <summary>Slot holds a fully generated thumbnail.</summary>
    /// <param name="Data">Generated thumbnail data, immutable once created.</param>
    public sealed record Drawn(StrainThumbnailData Data) : StrainThumbnailSlot;
}
