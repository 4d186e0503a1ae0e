using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Immutable state capturing the Eurocode 2 design code choices of the current project.
/// </summary>
public sealed record DesignCodeState : IJsonOnDeserialized
{
    /// <summary>
    /// Gets the code of the national annex whose provisions apply, in its canonical form.
    /// </summary>
    public string NationalAnnexCode
    {
        get;
        // The "eu" initializer writes the field directly without passing through Canonical, so a
        // default must already be in canonical form. Every assigned value is canonicalised. That
        // lets IsSwedishNationalAnnex match "se" exactly, and lets equality and ComputeHash treat
        // inputs that canonicalise alike as the same annex.
        init => field = NationalAnnexCodes.Canonical(value);
    } = "eu";

    /// <summary>
    /// Gets the code of the Eurocodes edition whose provisions apply — the year the edition
    /// was published.
    /// </summary>
    public string EurocodeVersionCode
    {
        get;
        // Parsing and keeping the parsed Code rejects an unreadable edition when the state is
        // built or read, not later in CreateDesignCode. The "2004" default bypasses this because
        // it writes the field directly.
        init => field = Eurocode2EditionCode.Parse(value).Code;
    } = "2004";

    /// <summary>
    /// Gets the code of the national annex version whose provisions apply.
    /// </summary>
    public string? NationalAnnexVersionCode { get; init; }

    /// <summary>
    /// Gets the project's safety class code — one of "SK1", "SK2" or "SK3".
    /// </summary>
    public string SafetyClassCode { get; init; } = "SK3";

    /// <summary>
    /// Gets the age the capacity assessment in the ultimate limit state is taken at.
    /// </summary>
    public DesignLoadingAge DesignLoadingAge { get; init; }

    /// <summary>
    /// Gets whether the assessment in the ultimate limit state is taken at an age — that is,
    /// whether the edition under which it is computed reads <see cref="DesignLoadingAge"/>.
    /// </summary>
    [JsonIgnore]
    public bool ComputesOnAnEditionThatReadsTheDesignLoadingAge =>
        CreateDesignCode().Version is Eurocode2Version2023;

    /// <summary>
    /// Gets a design code state with the defaults: the European annex code, the 2004 edition
    /// and safety class SK3.
    /// </summary>
    public static DesignCodeState Empty => new();

    /// <summary>
    /// Converts the safety class code to the <see cref="SafetyClass"/> enum; any code other
    /// than "SK1" or "SK2" is taken as the third class.
    /// </summary>
    public SafetyClass ToSafetyClass() => SafetyClassCode switch
    {
        "SK1" => SafetyClass.SC1,
        "SK2" => SafetyClass.SC2,
        _ => SafetyClass.SC3,
    };

    /// <summary>
    /// Gets whether the national annex is Sweden's.
    /// </summary>
    [JsonIgnore]
    public bool IsSwedishNationalAnnex => NationalAnnexCode == "se";

    /// <summary>
    /// Gets the factor of the safety class where the Swedish national annex applies.
    /// </summary>
    /// <remarks>
    /// Returns 1.0 for every other annex.
    /// </remarks>
    public double SafetyClassFactor => IsSwedishNationalAnnex
        ? ToSafetyClass().GetFactor()
        : 1.0;

    /// <summary>
    /// Creates the <see cref="Eurocode2DesignCode"/> for the given state of design code settings.
    /// </summary>
    public Eurocode2DesignCode CreateDesignCode() => Eurocode2DesignCode.CreateFromSettings(
        NationalAnnexCode,
        NationalAnnexVersionCode,
        Eurocode2EditionCode.Parse(EurocodeVersionCode),
        DesignLoadingAge,
        ToSafetyClass());

    /// <inheritdoc />
    void IJsonOnDeserialized.OnDeserialized() => RefuseAnEditionTheAnnexDoesNotHave();

    /// <summary>
    /// Refuses a national annex version code naming no edition of the annex the project
    /// declares, by creating the code the calculator creates, at open.
    /// </summary>
    private void RefuseAnEditionTheAnnexDoesNotHave()
    {
        // Runs only after System.Text.Json has set every property. The version can only be judged
        // against the annex, and init accessors run in an order this state does not control.
        // States built in code or by with-expressions are not checked here.
        try
        {
            // The created annex is discarded; only whether the pair is accepted matters.
            NationalAnnexFactory.Create(NationalAnnexCode, NationalAnnexVersionCode);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Only the out-of-range failure is rephrased, naming the property and the value read.
            // Other exceptions from the factory pass through unchanged.
            throw new ArgumentOutOfRangeException(
                nameof(NationalAnnexVersionCode),
                NationalAnnexVersionCode,
                $"No edition of the '{NationalAnnexCode}' National Annex has this code.");
        }
    }

    /// <summary>
    /// Computes a hash code over the stored design code choices.
    /// </summary>
    public int ComputeHash()
    {
        // The derived members follow from these five stored choices and are left out. A null
        // NationalAnnexVersionCode still hashes to a fixed value.
        var hash = new HashCode();
        hash.Add(NationalAnnexCode);
        hash.Add(EurocodeVersionCode);
        hash.Add(NationalAnnexVersionCode);
        hash.Add(SafetyClassCode);
        hash.Add(DesignLoadingAge);
        return hash.ToHashCode();
    }
}
