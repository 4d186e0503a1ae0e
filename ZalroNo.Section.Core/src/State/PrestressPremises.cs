using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The statements the prestress designer reaches for when found on the drawing.
/// </summary>
/// <remarks>
/// <para>
/// They are exactly the inputs the member is waiting on until answered, and the designer
/// already reaches for the same statements, so the UI does not go looking for them and
/// reason about the layers that decided which to read. Found on the drawing they are printed
/// as what the drawing says (a fraction of fspu clicked off it and a strength the drawing
/// sets); not found they are untyped so the designer offers them.
/// </para>
/// <para>
/// The copy a control is written from travels with the value it explains, so a control reads
/// the entry's copy rather than settling which text its value warrants. The application's
/// defaults are the premises in waiting, so they travel on the entry and grow by paths that
/// set one, each saying why.
/// </para>
/// </remarks>
public sealed record PrestressPremises
{
    /// <summary>
    /// How this is read also decides InitialStressIsTyped, whose Typed and TypedPerStrand cases
    /// both count as typed.
    /// </summary>
    public required InitialStressOrigin InitialStressOrigin { get; init; }

    /// <summary>
    /// Null when the designer typed the stress, so no copy sits beside a value the designer gave.
    /// </summary>
    public required string? InitialStress { get; init; }

    /// <summary>
    /// What another drawing in the job offers, where a drawing follows one that takes it.
    /// </summary>
    public OtherDrawingPrestress? InitialStressOffer { get; init; }

    /// <summary>
    /// Null means nothing to say. StrengthAtTransferIsTyped takes a null here with a ByStrength
    /// basis as a typed strength.
    /// </summary>
    public required string? StrengthAtTransfer { get; init; }

    public required string? StrandGrade { get; init; }

    public required StrengthAtTransferOrigin? StrengthAtTransferOrigin { get; init; }

    /// <summary>
    /// With no strands laid out the state's own origin is read, not the one For settles from a
    /// pick.
    /// </summary>
    public static bool InitialStressIsTyped(PrestressingState prestressing) =>
        (prestressing.Layout.IsEmpty ? prestressing.InitialStressOrigin : For(prestressing).InitialStressOrigin)
            is InitialStressOrigin.Typed or InitialStressOrigin.TypedPerStrand;

    /// <remarks>
    /// The strength at transfer is the drawing's sentence, so a strength that departs from the
    /// drawing is typed regardless of what the drawing says (a departure the designer states
    /// is typed, not dropped). The fallback is that placed pick, the intent.
    /// </remarks>
    public static bool StrengthAtTransferIsTyped(PrestressingState prestressing) =>
        For(prestressing).StrengthAtTransfer is null && prestressing.TransferBasis is TransferBasis.ByStrength;

    /// <remarks>
    /// The premises take the decision rather than validating it: the picked pattern is named
    /// on the entry but lives in the data files, not in the entry, so the copy is made from
    /// the catalog entry the id resolves to.
    /// </remarks>
    public static PrestressPremises For(PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(prestressing);

        // Each of the three lookups that fails gives the same unpicked premises rather than an
        // error: no published pattern placed, a profile id the catalog lacks, or a pattern the
        // profile does not resolve.
        if (prestressing.StrandPattern is not StrandPatternOrigin.Published placed)
            return Unpicked(prestressing);
        if (HollowCoreProfileCatalog.TryFind(placed.ProfileId) is not { } profile)
            return Unpicked(prestressing);
        if (StrandPatternPick.Resolve(profile, placed.Pattern) is not { } pick)
            return Unpicked(prestressing);

        // Read once so the origin and its copy below always agree.
        var fspu = InitialStressOrigin.Read(pick, prestressing);

        // The offer is made only when the drawing leaves fspu unstated and the pick uses the same
        // strand as the state. The drawing's release strength is quoted only on an exact match: a
        // drawing stating 35 MPa against a 35 MPa basis points to the drawing, while 30 MPa falls
        // to the origin's own copy. A pick that publishes its grade leaves the grade copy null.
        return new PrestressPremises
        {
            InitialStressOrigin = fspu,
            InitialStressOffer = fspu is InitialStressOrigin.NotStated && pick.HasSameStrandAs(prestressing)
                ? pick.InitialStressOnOtherDrawings : null,
            InitialStress = fspu.Match(
                onTheDrawing: _ => SectionPickerCopy.TensioningStressFromDrawing(pick.DrawingNumber),
                notStated: _ => "Not stated on the drawing: state it to run the member.",
                defaultTaken: _ => "Not stated on the drawing: state it to run the member.",
                onOtherDrawings: taken => SectionPickerCopy.TensioningStressFromOtherDrawings(taken.Producer),
                carried: _ => "Not stated on this drawing: carried over from the pattern picked before it.",
                typed: _ => null,
                typedPerStrand: _ => null
            ),
            // The strength the named basis takes puts itself: read off the drawing when the drawing
            // carries the release strength a ByStrength basis was given, so a basis that follows
            // the clicked drawing points there; named otherwise, with the basis kept as the intent
            // that goes through when the strength departs from the drawing.
            StrengthAtTransfer = pick.Ladder.ReleaseStrength_MPa is { } takenFromTheDrawing
                                    && prestressing.TransferBasis is TransferBasis.ByStrength basis
                                    && basis.CharacteristicStrength_MPa == takenFromTheDrawing
                ? SectionPickerCopy.StrengthAtTransferFromDrawing(pick.DrawingNumber)
                : StrengthAtTransferOrigin.Read(prestressing)?.Match(
                    notStated: _ => "Not stated on the drawing: state it to run the member.")
            ,
            StrengthAtTransferOrigin = StrengthAtTransferOrigin.Read(prestressing),
            StrandGrade = pick.Alternative.PublishedGrade is not null
                ? null
                : prestressing.StrandGrade == "Y1860S"
                    ? SectionPickerCopy.StrandGradeAppDefault(prestressing.StrandGrade)
                    : SectionPickerCopy.StrandGradeCarried(prestressing.StrandGrade)
        };
    }

    /// <summary>
    /// Starts from None, so any entry not set here reads empty. The carried copy needs strands laid
    /// out. The grade copy appears only while the grade still equals the application default.
    /// </summary>
    private static PrestressPremises Unpicked(PrestressingState prestressing) =>
        None with
        {
            InitialStressOrigin = InitialStressOrigin.Unpicked(prestressing),
            InitialStress = InitialStressOrigin.Unpicked(prestressing) is InitialStressOrigin.Carried && !prestressing.Layout.IsEmpty
                ? "Carried over from the producer's pattern picked before."
                : null,
            StrengthAtTransferOrigin = StrengthAtTransferOrigin.Read(prestressing),
            StrengthAtTransfer = StrengthAtTransferOrigin.Read(prestressing) is null
                ? null
                : "Not stated: state it to run the member.",
            StrandGrade = prestressing.AppDefaultStrandGrade is { } appDefault && appDefault.Grade == prestressing.StrandGrade ? SectionPickerCopy.StrandGradeAppDefaultWithoutADrawing(appDefault.Grade) : null,
        };

    /// <summary>
    /// The drawing statements of a member that carries none, so the entries read empty
    /// wherever nothing has been said.
    /// </summary>
    public static PrestressPremises None { get; } = new()
    {
        InitialStressOrigin = new InitialStressOrigin.Typed(),
        InitialStress = null,
        StrengthAtTransfer = null,
        StrandGrade = null,
        StrengthAtTransferOrigin = null,
    };
}
