using System.Globalization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The text of the section picker, said once: the rail, its lists, its states and the strand panel.
/// </summary>
/// <remarks>
/// Everything the picker says to a person lives here and nowhere else. Each control names the control,
/// not the phrase, and changing what it says is changing one constant.
/// </remarks>
public static class SectionPickerCopy
{
    /// <summary>
    /// Titles and actions for a search the catalog does not answer.
    /// </summary>
    public const string OutsideCatalogTitle = "Products outside the catalog";

    public const string NoMatchTitle = "Not in the catalog";

    public const string AskForProductAction = "Ask for this product";

    public const string ImportDrawingAction = "Import a drawing...";

    public const string ImportMatchTitle = "Import a section from a drawing";

    /// <summary>
    /// One action only: it switches every tag back on (D-251).
    /// </summary>
    public const string ShowHiddenAction = "Switch all tags on";

    /// <summary>The note under a Coming soon shape's canvas: the note only.</summary>
    public const string ShapeNotBuiltNote = "This shape is not available.";

    public const string ShapeNotBuiltBadge = "COMING SOON";

    public const string KeyboardHint = "Arrow keys move, Enter uses it.";

    public const string UseThisSection = "Use this section";

    public const string OutlineDeclarationLabel = "The outline is";

    public const string PlantNotStated = "Plant not stated";

    public const string NoLongerOfferedBadge = "NO LONGER OFFERED";

    /// <summary>
    /// This one has no offer. There is no corrected profile to move to, so the section keeps its
    /// saved dimensions.
    /// </summary>
    public const string WithdrawnAsUnsound = "This profile's published dimensions were found to be wrong, and no corrected version exists. Every result here is based on the dimensions as saved.";

    /// <summary>
    /// This offer pairs with UseCorrectedDimensions.
    /// </summary>
    public const string ProfileCorrectedOffer = "These dimensions were corrected after this section was saved. This section still uses the earlier ones.";

    /// <summary>
    /// This is the refusal form of ProfileCorrectedOffer, used for a section that has been edited.
    /// It offers no action.
    /// </summary>
    public const string ProfileCorrectedRefusal = "These dimensions were corrected after this section was saved. This section has been edited, so it keeps the dimensions as saved.";

    public const string UseCorrectedDimensions = "Use the corrected dimensions";

    /// <summary>
    /// This action pairs with ProfileRevisedOffer, as the corrected action pairs with
    /// ProfileCorrectedOffer.
    /// </summary>
    public const string UseRevisedDimensions = "Use the revised dimensions";

    public const string StrandPatternsHeading = "Strand patterns";

    public const string StrandPatternsProvenanceLabel = "where these patterns come from";

    public const string StrandPatternsProvenanceTitle = "Strand patterns";

    public const string SavedStrandPatternsHeading = "My patterns";

    public const string NoSavedStrandPatterns = "No patterns saved. Arrange the strands in a section, then Save as… to keep them.";

    public const string NoStrandPattern = "No strands";

    public const string StrandForceVariesByRung = "The tensioning force differs by pattern here - select one for its total initial prestress.";

    /// <summary>
    /// This is the variant for a drawing without force where nothing was typed: the field is
    /// cleared.
    /// </summary>
    public const string StrandForceNotStated = "This drawing states no force per strand, so the initial stress is cleared: enter it.";

    /// <summary>
    /// This is the variant where the user's typed stress survives the silent drawing.
    /// </summary>
    public const string StrandForceNotStatedTypedStressKept = "This drawing states no force per strand, so the initial stress you entered is kept.";

    public const string StrandNotSpelledOutOnThisDrawing = "The area and standard are read from the producer's own legend, not from this drawing.";

    /// <summary>
    /// The release strength has the same cleared-versus-kept pair as the force.
    /// </summary>
    public const string ReleaseStrengthNotStated = "This drawing states no release strength, so the strength at transfer is cleared: enter it.";

    public const string ReleaseStrengthNotStatedTypedStrengthKept = "This drawing states no release strength, so the strength at transfer you entered is kept.";

    public const string PublishedStrandBoundary = "A producer's drawing states strand positions and area. The tensioning stress is yours to set.";

    public const string CatalogShapeModified = "These dimensions started as the manufacturer's published profile and have been edited since.";

    public const string CatalogShapeUnverifiable = "These dimensions were saved as the manufacturer's published profile, which their data no longer confirms.";

    /// <summary>
    /// This has the same text as InitialStressToBeStated but is a separate constant, so each
    /// field's wording can change on its own.
    /// </summary>
    public const string StrengthAtTransferToBeStated = "Not stated on the drawing: state it to run the member.";

    public const string InitialStressToBeStated = "Not stated on the drawing: state it to run the member.";

    /// <summary>
    /// This is the manual-section form, with no drawing to refer to.
    /// </summary>
    public const string ToBeStatedWithoutADrawing = "Not stated: state it to run the member.";

    public const string InitialStressCarried = "Not stated on this drawing: carried over from the pattern picked before it.";

    public const string InitialStressCarriedToOwnStrands = "Carried over from the producer's pattern picked before.";

    /// <summary>
    /// The heading is written in capitals in the text itself, like the badges.
    /// </summary>
    public const string DrawingClosuresHeading = "CLOSED BY US ON THE MANUFACTURER'S DRAWING";

    /// <summary>The parametric shapes' names and descriptions.</summary>
    public const string RectangularName = "Rectangular";

    public const string RectangularDescription = "Width and height";

    public const string TSectionName = "T-Section";

    public const string TSectionDescription = "Flange over a web";

    public const string LSectionName = "L-section";

    public const string LSectionDescription = "One ledge";

    /// <summary>
    /// The caption over a shape's own size lists.
    /// </summary>
    public const string CommonSize = "Common size";

    public const string CommonWidth = "Common width";

    public const string CommonHeight = "Common height";

    public const string CommonSizeHint = "The sizes Svensk Betong lists as common. Picking one fills width and height; every dimension can still be typed.";

    public const string LeftBearingSetback = "Left bearing setback";

    public const string RightBearingSetback = "Right bearing setback";

    public const string BearingSetbackHint = "From the web face to the bearing centre. The default is half the ledge projection.";

    public const string PiecesRemovedOnConfirm = "Reinforcement removed on confirmation";

    public const string InvertedTName = "Inverted T";

    public const string InvertedTDescription = "Web over a flange";

    public const string CircularName = "Circular";

    public const string CircularDescription = "One diameter";

    public const string IGirderName = "I-Section";

    public const string IGirderDescription = "Two flanges and a web";

    public const string SlabStripName = "Slab Strip";

    public const string SlabStripDescription = "One metre of slab";

    public const string CustomOutlineName = "Custom Outline";

    public const string CustomOutlineDescription = "Corner coordinates";

    public const string ParametricFamilyName = "Parametric shapes";

    public const string HollowCoreFamilyName = "Hollow core";

    /// <summary>The selector chip that relists every shape, including the ones not built (D-249).</summary>
    public const string EveryFamilyChip = "Everything";

    public const string RailSelfWeightHeading = "CALCULATED SELF-WEIGHT";

    /// <summary>The weight's own heading, shared by the rail and the comparison's labels.</summary>
    public const string CalculatedFromGeometryHeading = "Calculated from the geometry";

    public const string ConcreteRow = "Concrete";

    public const string SelfWeightRow = "Self-weight";

    /// <summary>
    /// The casting mode's quiet line (D-240): the coverage already enters the run, so this reports it
    /// instead of offering it as something to do. No switch names remain on the rail.
    /// </summary>
    public const string JointedSelfWeightRow = "Self-weight, joints grouted";

    /// <summary>Where the statics side of the same switch lives, named on the shape's own section (D-256).</summary>
    public const string GroutedChannelRow = "One fully grouted channel";

    /// <summary>
    /// The shape's net concrete area, placed under the weight heading (D-236).
    /// </summary>
    public const string CalculatedConcreteAreaRow = "Concrete area";

    public const string PublishedConcreteAreaRow = "Concrete area, property sheet";

    /// <summary>Where a two-figure page put the property sheet's number (D-206).</summary>
    public const string CaptionedConcreteAreaRow = "Concrete area, section drawing caption";

    public const string PublishedCrackingMomentRow = "Cracking moment, Mr";

    /// <summary>
    /// The setting's name as the picker shows it.
    /// </summary>
    private const string UncrackedShearSetting = "Allow uncracked $V_{Rd,c}$";

    /// <summary>
    /// These are plain constants, not interpolated strings, so the dollar signs and braces are kept
    /// literally. Turning either into an interpolated string would need the braces doubled.
    /// </summary>
    public const string SecondMomentIxxRow = "Second moment of area, $I_{xx}$";

    public const string SecondMomentIyyRow = "Second moment of area, $I_{yy}$";

    public const string CentroidRow = "Centroid above the soffit";

    public const string NoPublishedWeightToCheckAgainst = "The drawing prints no weight, so there is nothing to check this against.";

    /// <summary>
    /// The footnote on the printed weight where their own drawing puts the extra tube concrete into that
    /// number. The number still wins, and the row never turns amber off it.
    /// </summary>
    public const string WorstCaseCarriesConcreteThatIsNotCounted = "Their figure allows for extra concrete in the cores from worn casting tubes, which they say may not be counted structurally.";

    /// <summary>
    /// The basis said when the printed figure is per slab and includes the unit's self-weight.
    /// </summary>
    public const string PerSlabIncludingSelfWeightSaid = "per slab, with the unit's self-weight already in it";

    /// <summary>
    /// The unstated-basis note (D-164): a published figure whose basis the document does not name.
    /// </summary>
    public const string BasisNotStatedNote = "They do not state what it is per, or whether self-weight is in it.";

    /// <summary>The strand panel's action that saves the current arrangement (D-206).</summary>
    public const string SaveStrandPatternAs = "Save as…";

    public const string SaveStrandPatternTitle = "Save these strands as a pattern";

    public const string SaveStrandPatternCommit = "Save pattern";

    public const string SaveStrandPatternNameLabel = "Name";

    public const string SaveStrandPatternNamePlaceholder = "What you will look for it under";

    public const string SaveStrandPatternNoteLabel = "Note (optional)";

    public const string SaveStrandPatternNotePlaceholder = "Where this arrangement came from";

    public const string SaveStrandPatternDropsThePublishedClaim = "Saved, these strands become yours: the section stops citing the producer's pattern.";

    public const string SaveStrandPatternDidNotLand = "The configuration could not be saved to your library. It will be gone when ZalroNo restarts.";

    public const string NoSavedStrandPatternsFitThisSection = "None of your saved patterns suit this section's strand layout.";

    /// <summary>
    /// The file dialog filter for the library's exchange file.
    /// </summary>
    public const string StrandPatternFileFilter = "ZalroNo library (*.aslib)|*.aslib";

    public const string ExportStrandPatterns = "Export all…";

    public const string ImportStrandPatterns = "Import…";

    public const string ExportStrandPatternsTitle = "Write your strand configurations to a file";

    /// <summary>
    /// The suggested file name has to keep the .aslib extension in step with
    /// StrandPatternFileFilter, or the dialog will not list the exported file.
    /// </summary>
    public const string ExportStrandPatternsFileName = "strand-configurations.aslib";

    public const string ImportStrandPatternsTitle = "Read strand configurations from a file";

    public const string StrandPatternsNotExported = "Your strand configurations could not be written to the file.";

    public const string ImportedStrandPatternsDidNotLand = "The imported patterns could not be saved to your library. They will be gone when ZalroNo restarts.";

    public const string StrandPatternFileIsFromANewerBuild = "This file is from a newer version of ZalroNo. Update ZalroNo to import it.";

    public const string StrandPatternFileCouldNotBeRead = "This file could not be read. Your library is unchanged.";

    public const string ApplyStrandPatternAddsBeside = "Add beside them";

    public const string ApplyStrandPatternCommit = "Apply pattern";

    public const string ApplyStrandPatternTickHint = "Untick what this section does not need.";

    public const string ApplyStrandPatternNothingTicked = "Nothing is ticked, so there is nothing to place.";

    /// <summary>
    /// The two options of the depth choice (D-260).
    /// </summary>
    public const string StrandPatternKeepTheSavedHeights = "The saved heights";

    public const string StrandPatternKeepTheSavedCovers = "The saved covers";

    public const string RenameStrandPatternCommit = "Rename pattern";

    public const string RenameStrandPatternDidNotLand = "The new name could not be saved to your library. It will read as before when ZalroNo restarts.";

    public const string StrandPatternDeleteDidNotLand = "The deletion could not be saved to your library. The configuration will be back when ZalroNo restarts.";

    public const string InitialStress = "Initial prestress";

    public const string StrengthAtTransfer = "Strength at transfer";

    public const string Megapascals = "MPa";

    /// <summary>
    /// The query is trimmed so surrounding whitespace is not echoed into the sentence. Because Trim
    /// is called on it, a null query throws instead of printing.
    /// </summary>
    public static string NoMatchBody(string query) => $"""No designation, manufacturer, country, drawing number or plant in the catalog matches {query.Trim()}. A similar-looking unit from another manufacturer is not a stand-in: at the same depth the internal geometry can change the concrete area by several percent.""";

    /// <summary>
    /// The query is trimmed here for the same reason as in NoMatchBody.
    /// </summary>
    public static string ImportMatchBody(string query) => $"""No product in the catalog matches {query.Trim()}. A section in your own DWG or DXF file comes in through the import.""";

    /// <summary>
    /// The count is only singular at exactly one. Zero takes the plural form and reads "0 matching
    /// products are hidden".
    /// </summary>
    public static string HiddenOnlyTitle(int count) => count == 1
        ? "1 matching product is hidden"
        : $"{count} matching products are hidden";

    /// <summary>
    /// The pronouns follow the same singular-at-one rule as the title above, so title and body
    /// agree.
    /// </summary>
    public static string HiddenOnlyBody(int count) => $"{(count == 1 ? "The catalog carries it, but its" : "The catalog carries them, but their")} country or supplier tag is switched off above.";

    /// <summary>The notice when tags hide part of a list that still holds products (D-251).</summary>
    public static string HiddenByTagsNotice(int count) => count == 1
        ? "1 matching product is hidden by the tags above."
        : $"{count} matching products are hidden by the tags above.";

    /// <summary>The rail's affirmative action, named after the member that earned the place (D-243).</summary>
    public static string UseFor(string memberName) => $"Use for {memberName}";

    /// <summary>
    /// The rung's standing, fit for a select's own label. Named apart from the band's result text (D-258):
    /// "Running" and not appraised say nothing, and "-" stands for not measured.
    /// </summary>
    public static string RungStandingText(RungStanding standing) => standing switch
    {
        RungStanding.NotAppraised or RungStanding.Running => null,
        RungStanding.Passes passes => RungPercent(passes.WorstUtilisation),
        RungStanding.Fails fails => RungPercent(fails.WorstFailing),
        RungStanding.FailsWithoutRatio => ResultsHeadlineCopy.Verdict(RunVerification.Failed),
        RungStanding.NotMeasured => "-",
        RungStanding.Awaits awaits => awaits.Standing,
    };

    /// <summary>
    /// The check that decides a rung, as the picker names it (D-258).
    /// </summary>
    public static string RungGoverningCheck(string check) => check;

    /// <summary>
    /// Rung percentages go through the design-check narrative's own formatter, so a rung reads the
    /// same figure as the check it comes from.
    /// </summary>
    private static string RungPercent(RowUtilization utilisation) =>
        DesignCheckNarrativeProjection.PercentText(utilisation);

    public static string ShapeNotBuiltFooterNote(string name) => $"{name} is not available.";

    /// <summary>
    /// This composes WithdrawnByProducer first, which ends in a full stop, so the result is two
    /// sentences about the same manufacturer.
    /// </summary>
    public static string WithdrawnByProducerAsPublished(string manufacturer) => $"{WithdrawnByProducer(manufacturer)} This section is that unit as it was published.";

    /// <summary>
    /// <see cref="WithdrawnByProducerAsPublished"/>'s other half: the third trust state the controls
    /// still wore as the producer's (D-248).
    /// </summary>
    public static string WithdrawnByProducer(string manufacturer) => $"{manufacturer} no longer publishes this profile.";

    /// <summary>
    /// The profile-survival offer (D-187): the unit the section was saved beside is no longer its.
    /// </summary>
    public static string ProfileRevisedOffer(string manufacturer) => $"{manufacturer} has revised this profile since this section was saved. This section is the unit as it was published then.";

    /// <summary>
    /// The first sentence matches ProfileRevisedOffer, so offer and refusal read alike up to the
    /// consequence. Only the second sentence differs, because an edited section keeps its saved
    /// dimensions.
    /// </summary>
    public static string ProfileRevisedRefusal(string manufacturer) => $"{manufacturer} has revised this profile since this section was saved. This section has been edited, so it keeps the dimensions as saved.";

    /// <summary>
    /// The country-annex refusal (D-194): both names stay the producer's and the governing's.
    /// </summary>
    public static string ProducerCountryAnnexOffer(string designation, string country, string projectAnnex) => $"{designation} is made in {country}; this project is designed to {projectAnnex}.";

    public static string UseCountryAnnex(string countryAdjective) => $"Use {countryAdjective} annex";

    /// <summary>The origin line's producer attribution (D-173/D-177).</summary>
    public static string StrandPatternsPublishedBy(string manufacturer) => $"Published by {manufacturer}.";

    /// <summary>
    /// A null drawing number drops the parenthetical and leaves the force alone. The force arrives
    /// already formatted, and this only adds the kN unit.
    /// </summary>
    public static string StrandForceStated(string force, string drawingNumber) => drawingNumber == null
        ? $"{force} kN per strand."
        : $"{force} kN per strand (drawing {drawingNumber}).";

    /// <summary>
    /// The silence's fallback copy (D-270): the drawing states no force, and the stress already taken
    /// from the producer's other drawings stays.
    /// </summary>
    public static string StrandForceFromOtherDrawingsKept(string producer) => $"This drawing states no force per strand. The initial stress taken from {producer}'s other drawings is kept.";

    /// <summary>
    /// This follows the same null rule as StrandForceStated. The strength arrives formatted, and
    /// MPa is added here.
    /// </summary>
    public static string ReleaseStrengthStated(string strength, string drawingNumber) => drawingNumber == null
        ? $"Release strength {strength} MPa."
        : $"Release strength {strength} MPa (drawing {drawingNumber}).";

    /// <summary>The strand panel's boundary line (D-173).</summary>
    public static string StrandTranscriptionBoundary(string drawingNumber, bool setsTensioningStress) => setsTensioningStress switch
    {
        false when drawingNumber is null => "Strand positions and area are from the drawing. The tensioning stress is yours to set.",
        false => $"Strand positions and area are from drawing {drawingNumber}. The tensioning stress is yours to set.",
        true when drawingNumber is null => "Strand positions, area and tensioning stress are from the drawing. The strand grade and the tendon system are yours to set.",
        _ => $"Strand positions, area and tensioning stress are from drawing {drawingNumber}. The strand grade and the tendon system are yours to set.",
    };

    /// <summary>
    /// The grade line's note when the manufacturer prints another (D-147).
    /// </summary>
    public static string StrandGradeOffThePublishedOne(string manufacturer, string grade) => $"{manufacturer} publish {grade} for this unit's strands.";

    /// <summary>
    /// The sawn-shape note on the sheet and the summary (D-140): the capacity, self-weight and strand
    /// pattern are the full-width unit's, which is said plainly.
    /// </summary>
    public static string CatalogShapeSawn(SlabCut cut) => $"Sawn to {PickedProfileSheet.Number(cut.WidthLeft_mm)} mm wide along its {SawnSide(cut.Edge)} edge. The manufacturer's capacity, self-weight and strand pattern are for the full-width slab.";

    /// <summary>
    /// The switch has no discard arm. An edge value outside Left and Right, such as an integer cast
    /// to SawnEdge, throws SwitchExpressionException instead of printing.
    /// </summary>
    public static string SawnSide(SawnEdge edge) => edge switch
    {
        SawnEdge.Left => "left",
        SawnEdge.Right => "right",
    };

    /// <summary>
    /// The strength row's note when the drawing states the value (D-174).
    /// </summary>
    public static string StrengthAtTransferFromDrawing(string drawingNumber) => drawingNumber == null
        ? "Strength at transfer, stated on the producer's drawing."
        : $"Strength at transfer, stated on drawing {drawingNumber}.";

    /// <summary>
    /// The stress field's badge when the drawing states the force (D-175): carried beside the arrangement
    /// it came with, never beside the screen it is checked against (D-148).
    /// </summary>
    public static string TensioningStressFromDrawing(string drawingNumber) => drawingNumber == null
        ? "From the force per strand stated on the producer's drawing."
        : $"From the force per strand stated on drawing {drawingNumber}.";

    /// <summary>
    /// The boundary line's completion (D-270): the boundary names the source of the number beside the
    /// field it filled rather than only in the offer above it.
    /// </summary>
    public static string TensioningStressFromOtherDrawings(string producer) => $"From the force per strand stated on {producer}'s other drawings.";

    /// <summary>
    /// The offer's own source line (D-270): this drawing states no force, so the offer is a stress taken
    /// from another of the producer's drawings, and the line says so in the producer's name.
    /// </summary>
    public static string InitialStressOfferSource(string producer) => $"This drawing states no force per strand. The force below is stated on {producer}'s other drawings.";

    /// <summary>
    /// The force and stress come preformatted. Only the force gets its unit here, so the stress
    /// string must carry its own.
    /// </summary>
    public static string UseInitialStressFromOtherDrawings(string force, string stress) => $"Use {force} kN per strand = {stress}";

    /// <summary>
    /// The grade field's badge when nothing took its place: the drawing names area and standard only (D-174,
    /// D-243), so the value is the app default or one the member typed.
    /// </summary>
    public static string StrandGradeAppDefault(string grade) => $"{grade}: not on the drawing, app default";

    /// <summary>
    /// The badge when a freshly picked pattern names none and the previous grade was carried across (D-243).
    /// </summary>
    public static string StrandGradeCarried(string grade) => $"{grade}: not on the drawing, carried from an earlier pattern";

    /// <summary>
    /// The badge for a manual section with no drawing behind it: there this one default is simply it.
    /// </summary>
    public static string StrandGradeAppDefaultWithoutADrawing(string grade) => $"{grade}, app default";

    /// <summary>
    /// The id is joined with plain concatenation, and a null id joins as nothing, so it prints as
    /// empty quotes.
    /// </summary>
    public static string ProfileNotInCatalog(string profileId) => "Profile \"" + profileId + "\" is not in the catalog, so the section is not checked. Pick a profile from the catalog.";

    /// <summary>
    /// Like ProfileNotInCatalog, a null grade prints as empty quotes.
    /// </summary>
    public static string StrandGradeNotKnown(string grade) => "Strand grade \"" + grade + "\" is not known, so the section is not checked. Pick a strand grade from the list.";

    /// <summary>
    /// The strand attempt's reason, shared by both rungs (D-250).
    /// </summary>
    public static string StrandPatternNotInCatalog(string rung, string alternativeSymbol, string profile) => $"The {rung} strand pattern ({alternativeSymbol}) of {profile} is not in the catalog, so the section is not checked. Pick a strand pattern from the catalog.";

    /// <summary>A piece's position, for the attempt's removed list (D-222).</summary>
    public static string RemovedPiece(string name, double x, double y) => $"{name} at {x:0.#} mm from the left and {y:0.#} mm above the soffit";

    public static string RemovedBar(int number) => $"Bar {number}";

    public static string RemovedStrand(int number) => $"Strand {number}";

    /// <summary>The shelved-row subtitle: drawing number beside plant, the plant alone when there is no drawing (D-230).</summary>
    public static string RowSubtitle(string drawingNumber, string plant) => drawingNumber == null
        ? plant
        : drawingNumber + ", " + plant;

    /// <summary>The rail and footer product title: designation first, maker beside it (D-236).</summary>
    public static string ProductFullName(string designation, string manufacturer) => designation + ", " + manufacturer;

    /// <summary>
    /// The project's concrete grade against the one the manufacturer casts in (D-157).
    /// </summary>
    public static string ConcreteMismatch(string specified, string selected) => $"The manufacturer casts this section in {specified}, but the project currently uses {selected}.";

    /// <summary>
    /// When the project already uses the manufacturer's grade but states different concrete properties (D-157).
    /// </summary>
    public static string ConcretePropertiesMismatch(string grade) => $"The manufacturer casts this section in {grade}, but the selected {grade} states different properties.";

    /// <summary>The calculated weight row's label names its basis (D-237).</summary>
    public static string CalculatedSelfWeightRow => $"Self-weight, {CalculatedWeightBasisSaid}";

    /// <summary>
    /// The N0 format prints no decimals and adds the group separator of
    /// DisplayDecimals.TextNumberFormat. This is a computed property, not a constant, so the text
    /// follows that format each time it is read.
    /// </summary>
    public static string CalculatedWeightRow => $"Self-weight, concrete only at {25d.ToString("N0", DisplayDecimals.TextNumberFormat)} kN/m³";

    /// <summary>The 2500 kg/m³ basis of the calculated weight, said with its unit (D-236).</summary>
    private static string CalculatedWeightBasisSaid => $"concrete only at {2500d.ToString("N0", DisplayDecimals.TextNumberFormat)} kg/m³";

    /// <summary>The sawn slab's weight is computed, and its note says so beside the capacity's (D-170).</summary>
    public static string SawnSlabWeight(string widthLeft_mm) => "Calculated for the slab sawn to " + widthLeft_mm + " mm. The manufacturer's weight is for the full-width slab.";

    /// <summary>Weight, then the manufacturer who printed it, then where (D-219); one sentence per outcome.</summary>
    public static string WeighedByTheManufacturer(string weight, string citation) => weight + " the manufacturer weighed (" + citation + ")";

    public static string PrintedByTheManufacturer(string weight, string citation) => weight + " the manufacturer prints on " + citation;

    public static string WorstCaseFromTheManufacturer(string weight, string citation) => weight + " the manufacturer prints as their worst case (" + citation + ")";

    /// <summary>
    /// The comparison sentence (D-236): the calculated weight held against the manufacturer's printed
    /// figure, which it quotes.
    /// </summary>
    public static string CalculatedWeightMatchesPublished(string published, string overModuleWidth) => HeldAgainstPublished("matches", published, overModuleWidth);

    /// <summary>
    /// The direction comes only from lighter, so percent should be a magnitude without a sign.
    /// Passing "4" and true gives "It is 4 % lighter than the …", while a signed "-4" would print
    /// the minus sign as well.
    /// </summary>
    public static string CalculatedWeightDiffersFromPublished(string percent, bool lighter, string published, string overModuleWidth) => HeldAgainstPublished($"is {percent} % {(lighter ? "lighter" : "heavier")} than", published, overModuleWidth);

    /// <summary>
    /// A null overModuleWidth drops the module clause and starts with "It". The published argument
    /// is placed after "the", so it must read as a noun phrase there, as the outputs of
    /// WeighedByTheManufacturer and PrintedByTheManufacturer do. With "1200" the sentence opens
    /// "Over their nominal 1200 mm module it …".
    /// </summary>
    private static string HeldAgainstPublished(string verdict, string published, string overModuleWidth) => $"{(overModuleWidth == null ? "It" : $"Over their nominal {overModuleWidth} mm module it")} {verdict} the {published}.";

    /// <summary>What remains after the two above: "displayed, not verified" answers nothing (E-248).</summary>
    public static string WhatTheComparisonLeavesOpen(bool differenceIsUnexplained, bool moduleWidthIsStated)
    {
        // The two flags give four outcomes. An unexplained difference always gets a sentence, and
        // the longer one is used when no module width is stated. An explained difference with a
        // stated width returns null.
        if (differenceIsUnexplained)
            return moduleWidthIsStated
                ? "The difference is not explained."
                : "The difference is not explained, and with no module width stated the two figures need not be per m² of the same thing.";
        // A null return means the comparison leaves nothing open, so the caller must show no line
        // rather than an empty one.
        return moduleWidthIsStated
            ? null
            : "The document states no module width, so the two figures need not be per m² of the same thing.";
    }

    /// <summary>
    /// A null basisSaid falls back to BasisNotStatedNote. Otherwise the basis phrase becomes its
    /// own sentence, e.g. "The figure is per slab, with the unit's self-weight already in it."
    /// </summary>
    public static string PublishedCrackingMomentNote(string rung, string grade, string basisSaid, string citation) => $"Mr is transcribed for pattern {rung} in {grade} from {citation}, and has not been checked. "
        + (basisSaid == null ? BasisNotStatedNote : "The figure is " + basisSaid + ".");

    /// <summary>The D-201 announcement's own words: what the picker names its switch (D-244).</summary>
    public static string PublishedShearCapacityAvailableNote(string manufacturer, string method, string citation) => $"{manufacturer} publish a design shear capacity for this pattern{(method == null ? "" : $" ({method})")}, {citation}. The shear row can compare it with "
        + $"ours only where the section is still theirs and the {UncrackedShearSetting} setting is on.";

    /// <summary>The profile's own strand numbers, shared by both rungs (D-243).</summary>
    public static string StrandLabel(string diameter, string areaPerStrand) => $"Ø{diameter} mm, {areaPerStrand} mm² per strand";

    /// <summary>The applied row's label is the diameter alone (D-250): the count already opens every row, and the letter said nothing.</summary>
    public static string StrandDiameterLabel(string diameter) => "Ø" + diameter + " mm";

    public static string StrandLine(string strandLabel, string standard) => strandLabel + ", " + standard;

    public static string StrandPatternLabel(string strandCount, string diameter) => strandCount + "Ø" + diameter;

    /// <summary>The rung's name ahead, so it cannot be read as another line of the profile (D-178).</summary>
    public static string NamedStrandPatternLabel(string rung, string strandPattern) => rung + ", " + strandPattern;

    /// <summary>
    /// A null prestress is said as not stated rather than printed empty. The unit here is kN, while
    /// the typed variant below states MPa.
    /// </summary>
    public static string SelectedStrandPatternDetails(string totalArea, string initialPrestress) => initialPrestress == null
        ? $"Total strand area {totalArea} mm². Initial prestress not stated"
        : $"Total strand area {totalArea} mm². Initial prestress {initialPrestress} kN";

    /// <summary>The manual path's arrangement line (D-147): the stress as typed, in MPa.</summary>
    public static string SelectedStrandPatternDetailsTyped(string totalArea, string initialStress) => $"Total strand area {totalArea} mm². Initial prestress {initialStress} MPa, typed";

    /// <summary>
    /// Only a count of one is singular. The totals string follows as its own sentence, e.g. the
    /// output of SelectedStrandPatternDetails.
    /// </summary>
    public static string SawnStrandPatternDetails(int strandsLeft, string totals) => strandsLeft == 1
        ? "1 strand left after sawing. " + totals
        : $"{strandsLeft} strands left after sawing. {totals}";

    /// <summary>
    /// Both covers are millimetre figures given without units, and the citation closes the sentence
    /// in brackets.
    /// </summary>
    public static string ProducerCannotCast(string exposureClass, string requiredCover, string maximumCover, string citation) => $"{exposureClass} needs {requiredCover} mm strand cover; {maximumCover} mm is the maximum "
        + $"cast ({citation}).";

    /// <summary>
    /// The origin line of a producer's pattern (D-113, D-158): as published, sawn, edited, or no longer confirmed.
    /// </summary>
    public static string StrandPatternAsPublished(string rung, string drawingNumber) => drawingNumber == null
        ? "These strands are the " + rung + " pattern."
        : $"These strands are the {rung} pattern from drawing {drawingNumber}.";

    /// <summary>
    /// A null drawing number drops the drawing clause, as in StrandPatternAsPublished.
    /// </summary>
    public static string StrandPatternSawn(string rung, string drawingNumber) => drawingNumber == null
        ? "These strands are what the saw left of the " + rung + " pattern."
        : $"These strands are what the saw left of the {rung} pattern from drawing {drawingNumber}.";

    /// <summary>
    /// This follows the same null rule. The long form is split across two literals only for line
    /// length.
    /// </summary>
    public static string StrandPatternModified(string rung, string drawingNumber) => drawingNumber == null
        ? "These strands started as the " + rung + " pattern and have been edited since."
        : $"These strands started as the {rung} pattern from drawing {drawingNumber} and have "
                    + "been edited since.";

    /// <summary>
    /// This follows the same null rule, and the manufacturer is not named here.
    /// </summary>
    public static string StrandPatternUnverifiable(string rung, string drawingNumber) => drawingNumber == null
        ? "These strands were saved as the " + rung + " pattern, which the manufacturer's data no longer confirms."
        : $"These strands were saved as the {rung} pattern from drawing {drawingNumber}, which "
                    + "the manufacturer's data no longer confirms.";

    /// <summary>The user's own pattern, named with the day it was saved (D-205).</summary>
    public static string StrandPatternAsSaved(string name, System.DateOnly savedOn) => $"These strands are your {name} pattern, saved {Day(savedOn)}.";

    /// <summary>
    /// The own-plus-library state when the section added strands beside the picked pattern (D-207).
    /// </summary>
    public static string StrandPatternAsSavedWithExtraStrands(string name, System.DateOnly savedOn, int extras) => $"These strands are your {name} pattern, saved {Day(savedOn)}, plus {Strands(extras)} you added.";

    /// <summary>
    /// The count is said in layers, for sections whose strands are counted that way. One reads
    /// "plus 1 layer you added."
    /// </summary>
    public static string StrandPatternAsSavedWithExtraLayers(string name, System.DateOnly savedOn, int extras) => $"These strands are your {name} pattern, saved {Day(savedOn)}, plus {Layers(extras)} you added.";

    /// <summary>
    /// The date goes through Day, so it reads in the same ISO form as every other saved date.
    /// </summary>
    public static string StrandPatternSavedThenEdited(string name, System.DateOnly savedOn) => $"These strands started as your {name} pattern, saved {Day(savedOn)}, and have been edited "
                    + "since.";

    /// <summary>The orphan link: the saved name and date still print, the pattern is gone from the library (D-205).</summary>
    public static string StrandPatternNoLongerInYourLibrary(string name, System.DateOnly savedOn) => $"These strands were saved as your {name} pattern on {Day(savedOn)}, which is no longer in "
                    + "your library.";

    /// <summary>The note's own prefix, so a glance tells it from the other lines (D-206).</summary>
    public static string StrandPatternYourNote(string note) => "Your note: " + note;

    /// <summary>
    /// The consent line's provenance (D-206): where and when the pattern was saved.
    /// </summary>
    public static string SaveStrandPatternRecords(string section, System.DateOnly savedOn) => $"Saved from {section}, {Day(savedOn)}.";

    /// <summary>
    /// How many saved patterns do not suit this section (D-210).
    /// </summary>
    public static string MoreSavedStrandPatternsDoNotFitThisSection(int count) => count == 1
        ? "One more saved pattern does not suit this section's strand layout."
        : $"{count} more saved patterns do not suit this section's strand layout.";

    /// <summary>
    /// The export's result line (D-196).
    /// </summary>
    public static string StrandPatternsExported(int count) => "Wrote " + Patterns(count) + " to the file.";

    /// <summary>
    /// Exactly one sentence is chosen, depending on which counts are zero.
    /// </summary>
    public static string StrandPatternsImported(int added, int updated)
    {
        // This test has to come first. Without it, a run that changed nothing would fall into the
        // "Added" arm and read "Added 0 configurations." Each later arm can then assume at least
        // one of the two counts is non-zero.
        if (added == 0 && updated == 0)
            return "These configurations are already in your library.";
        // Only additions happened, so the updated half is left out.
        if (updated == 0)
            return $"Added {Patterns(added)}.";
        // Only updates happened, so the added half is left out.
        if (added == 0)
            return $"Updated {Patterns(updated)}.";
        // Only the first count carries its noun. With added 2 and updated 1 this reads "Added 2
        // configurations, updated 1.", where "updated" borrows "configurations" from the first
        // half.
        return $"Added {Patterns(added)}, updated {updated}.";
    }

    /// <summary>
    /// The leading space is part of the text, so this clause can be appended straight after a
    /// result sentence such as StrandPatternsImported. With count 1 it reads " 1 configuration in
    /// the file could not be read."
    /// </summary>
    public static string SomeStrandPatternsCouldNotBeRead(int count) => $" {Patterns(count)} in the file could not be read.";

    /// <summary>
    /// The refusal for a file of another library (D-205): it names the kind, never a quiet nothing.
    /// </summary>
    public static string StrandPatternFileIsAnotherLibrary(string kind) => $"This file holds '{kind}', which this version of ZalroNo does not read. Update ZalroNo to import it.";

    /// <summary>The replace option, counted in this section's own unit (D-208).</summary>
    public static string ApplyStrandPatternReplacesStrands(int standing) => "Replace the " + Strands(standing) + " already here";

    /// <summary>
    /// Like the strands form, this counts in layers and is singular at one: "Replace the 1 layer
    /// already here".
    /// </summary>
    public static string ApplyStrandPatternReplacesLayers(int standing) => "Replace the " + Layers(standing) + " already here";

    /// <summary>The diameter the bare stack would gain (D-211): this section's, named whenever the refusal allows it.</summary>
    public static string ApplyStrandPatternAddsBesideAtSectionDiameter(double diameter_mm) => "Add beside them, at this section's Ø" + Millimetres(diameter_mm) + " mm";

    /// <summary>
    /// A count of configurations, singular for one.
    /// </summary>
    private static string Patterns(int count) => count == 1 ? "1 configuration" : $"{count} configurations";

    /// <summary>The apply card's title (D-207).</summary>
    public static string ApplyStrandPatternTitle(string name) => "Apply " + name;

    /// <summary>One pattern's strand set in this section's own numbers (D-211).</summary>
    public static string StrandPatternUnitAt(double x_mm, double y_mm, int strandCount, double area_mm2)
    {
        // The multiplier only appears above one strand, which makes area_mm2 the area of each
        // strand. Three strands of 98.7 read "3 × 98.7 mm²". A count of one, or of zero or less,
        // prints the bare area.
        var arrangement = strandCount > 1 ? $"{strandCount} × {Millimetres(area_mm2)} mm²" : $"{Millimetres(area_mm2)} mm²";
        // Coordinates print in (x, y) order with a single unit after the pair. Each number goes
        // through the same Millimetres formatting as the area.
        return $"({Millimetres(x_mm)}, {Millimetres(y_mm)}) mm, {arrangement}";
    }

    /// <summary>
    /// The height is measured from the bottom, and the spacing is printed after an "s". Each figure
    /// passes through the same Millimetres formatting.
    /// </summary>
    public static string StrandPatternLayerAt(double height_mm, double diameter_mm, double spacing_mm) => $"{Millimetres(height_mm)} mm from the bottom, Ø{Millimetres(diameter_mm)} s{Millimetres(spacing_mm)}";

    /// <summary>The depth prompt's body, the group counts in the user's own wording (D-215).</summary>
    public static string StrandPatternDepthsDiffer(StrandPatternAnchorGroups groups)
    {
        // This fails with ArgumentNullException before any member of groups is read, and names the
        // argument.
        System.ArgumentNullException.ThrowIfNull(groups);
        return $"Saved on {Millimetres(groups.SavedOnHeight_mm)} mm, applied to {Millimetres(groups.SectionHeight_mm)} mm: {groups.Top} in the top third, {groups.Middle} at mid-depth, {groups.Bottom} in the bottom third.";
    }

    /// <summary>The move's own consequence, in this section's millimetres (D-215).</summary>
    public static string StrandPatternKeepTheSavedHeightsDoes(StrandPatternAnchorGroups groups)
    {
        // The groups argument is guarded here the same way, before its shift is read.
        System.ArgumentNullException.ThrowIfNull(groups);
        // Math.Abs keeps the printed distance positive, and the sign only picks the wording. A
        // Shift_mm of -30 reads "30 mm nearer" and +30 reads "30 mm further from". A shift of
        // exactly zero takes the "nearer" wording and reads "0 mm nearer".
        return $"Nothing moves: the top third ends up {Millimetres(System.Math.Abs(groups.Shift_mm))} mm {(groups.Shift_mm > 0 ? "further from" : "nearer")} the top face than it was saved at.";
    }

    public static string StrandPatternKeepTheSavedCoversDoes(StrandPatternAnchorGroups groups)
    {
        // The groups argument is guarded here too, before the counts decide which clauses appear.
        System.ArgumentNullException.ThrowIfNull(groups);
        // This holds only the clauses for groups that are not empty, in bottom-then-middle order.
        var stays = new System.Collections.Generic.List<string>();
        // A group with a zero count is left out of the sentence, so an empty group never gets a
        // clause.
        if (groups.Bottom > 0)
            stays.Add("the bottom third keeps its cover by keeping its height");
        // Mid-depth gets its clause only when that group holds something.
        if (groups.Middle > 0)
            stays.Add("mid-depth is near neither face");
        // The direction follows the same sign rule as the saved-heights line: positive reads "up"
        // and zero or negative reads "down". The figure is always the absolute shift.
        var moves = $"The top third moves {Millimetres(System.Math.Abs(groups.Shift_mm))} mm {(groups.Shift_mm > 0 ? "up" : "down")} with the top face.";
        // When neither bottom nor middle holds anything, only the top-third sentence is said. With
        // both present it reads "… Nothing else moves: the bottom third keeps its cover by keeping
        // its height, and mid-depth is near neither face."
        return stays.Count == 0 ? moves : $"{moves} Nothing else moves: {string.Join(", and ", stays)}.";
    }

    /// <summary>
    /// What the picked subset alone carries: its count and its strand area (D-263).
    /// </summary>
    public static string StrandPatternSubsetStrands(int kept, int total, double area_mm2) => $"{kept} of {total} strands, A_p {Millimetres(area_mm2)} mm²";

    /// <summary>
    /// Layers are counted per metre, so this area is per metre. The strands form above gives an
    /// absolute area.
    /// </summary>
    public static string StrandPatternSubsetLayers(int kept, int total, double areaPerMetre_mm2) => $"{kept} of {total} layers, A_p {Millimetres(areaPerMetre_mm2)} mm²/m";

    /// <summary>Established "28.8"-style numbers by the method's own precedent; localisation is out of scope.</summary>
    private static string Millimetres(double value) => PickedProfileSheet.Number(value);

    /// <summary>
    /// A count in strands or in layers, singular for one.
    /// </summary>
    private static string Strands(int count) => count == 1 ? "1 strand" : $"{count} strands";

    /// <summary>
    /// Like Strands, only one is singular, and zero reads "0 layers".
    /// </summary>
    private static string Layers(int count) => count == 1 ? "1 layer" : $"{count} layers";

    /// <summary>A saved pattern's subtitle: its count, the section it came from and the day it was saved.</summary>
    public static string SavedStrandPatternSubtitleStrands(int count, string section, System.DateOnly savedOn) => $"{Strands(count)}, {section}, {Day(savedOn)}";

    /// <summary>The same subtitle, the count's noun being the member's own (D-217).</summary>
    public static string SavedStrandPatternSubtitleLayers(int count, string section, System.DateOnly savedOn) => $"{Layers(count)}, {section}, {Day(savedOn)}";

    public static string RenameSavedStrandPattern(string name) => "Rename " + name;

    public static string DeleteSavedStrandPattern(string name) => "Delete " + name;

    /// <summary>The inline editor's title (D-206): a small panel, not the consent's routing card.</summary>
    public static string RenameStrandPatternTitle(string name) => "Rename " + name;

    /// <summary>
    /// The name is joined as given, so it prints exactly as the library stores it.
    /// </summary>
    public static string StrandPatternDeleted(string name) => name + " deleted from your library.";

    /// <summary>
    /// ISO 8601: unambiguous across regions and sortable as text.
    /// </summary>
    private static string Day(System.DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
