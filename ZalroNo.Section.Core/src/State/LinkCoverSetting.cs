using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

using UnitsNet;

using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A design's link cover: either the cover the links' bond requires, or one cover entered for every
/// case. It stands beside <see cref="CoverCaseState"/> rather than inside it.
/// </summary>
[JsonDerivedType(typeof(Required), "required")]
[JsonDerivedType(typeof(Custom), "custom")]
public abstract record LinkCoverSetting {
    /// <summary>The tolerance within which two covers, in millimetres, count as the same.</summary>
    public const double SameCover_mm = 1e-6;

    /// <summary>The default: no link cover entered, so a link gets the cover its bond requires.</summary>
    public static readonly LinkCoverSetting Default = new Required();

    /// <summary>
    /// Private, so only the nested Required and Custom can derive, and Match covers every option.
    /// </summary>
    private LinkCoverSetting() {
    }

    /// <summary>Dispatches over the chosen option.</summary>
    public abstract T Match<T>(Func<T> required, Func<double, T> custom);

    /// <summary>
    /// The cover the design's links have - the entered cover if one was entered,
    /// otherwise the cover their bond requires.
    /// </summary>
    public LinkCover Resolve(double requiredCover_mm) =>
        Match<LinkCover>(required: () => new LinkCover.AtItsRequirement(Length.FromMillimeters(requiredCover_mm)),
            custom: cover_mm => new LinkCover.Entered(Length.FromMillimeters(cover_mm)));

    /// <summary>
    /// A link cover equal to the required cover - no extra cover for links (the default).
    /// Each case's links get the cover their bond requires.
    /// </summary>
    public sealed record Required : LinkCoverSetting {
        /// <summary>
        /// Ignores the custom branch; Resolve then uses the required cover passed to it.
        /// </summary>
        public override T Match<T>(Func<T> required, Func<double, T> custom) =>
            required();
    }

    /// <summary>
    /// A specific link cover entered for every case, overriding the cover each case's links would
    /// otherwise get.
    /// </summary>
    public sealed record Custom : LinkCoverSetting {
        /// <summary>
        /// Assigning through the init accessor applies its check here too, as it does for
        /// with-expressions.
        /// </summary>
        public Custom(double cover_mm) => Cover_mm = cover_mm;

        public double Cover_mm {
            get;
            // Zero is accepted. A negative cover throws, and so does NaN, because NaN fails the
            // comparison.
            init => field = value >= 0 ?
                value :
                throw new ArgumentOutOfRangeException(nameof(Cover_mm), value, "A link's cover is not negative.");
        }

        /// <summary>
        /// The entered cover replaces whatever requirement Resolve is given.
        /// </summary>
        public override T Match<T>(Func<T> required, Func<double, T> custom) =>
            custom(Cover_mm);
    }
}
