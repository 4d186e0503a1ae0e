using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Prose for the results span the crack width check gathers from its
/// cracking derivation and its measured crack width.
/// </summary>
public static class CrackWidthCopy
{
    /// <summary>The Cl. 8.4.3 cap.</summary>
    public const string BarAnchorageExceeded =
        "A partly anchored bar carries more stress than its anchorage develops (EC2 §8.4.3); $w_k$ is not evaluated.";

    /// <summary>
    /// The crack width check's copy when decompression governs crack
    /// control for bonded-tendon members.
    /// </summary>
    public const string DecompressionGoverns =
        "Crack control for bonded-tendon members in this exposure class is governed by "
        + "decompression (EC2 7.3.1); see the Decompression check.";

    /// <summary>
    /// The row the Check card labels an uncracked member with, so a
    /// member uncracked for every case sits under a row that says so.
    /// </summary>
    public const string SectionUncracked = "Section uncracked under all SLS combinations";

    /// <summary>The Check card row a cracking derivation's steps sit under.</summary>
    public const string CrackingCheckHeader = "Cracking check";

    /// <summary>
    /// The reason a steel bar does not enter the reference strain, in
    /// prose an engineer recognises.
    /// </summary>
    public const string RebarInCompressionFact = "Rebar in compression";

    /// <summary>
    /// Reported when the tension face carries no crack-control steel.
    /// </summary>
    public const string NoCrackControlSteelOnTensionFaceFact = "No crack-control steel on the tension face";

    /// <summary>
    /// Fact form with no case name; UncrackedFaceSteelBeyondMidDepth is the per-case wording.
    /// </summary>
    public const string UncrackedFaceSteelBeyondMidDepthFact =
        "No SLS combination cracks the tension face, and its steel lies beyond mid-depth";

    /// <summary>
    /// Spliced into CrackedFaceCarriesNoSteel in front of " at that face.", so it stays an
    /// imperative with no closing punctuation.
    /// </summary>
    public const string AddSteelAtTheFace = "Add bars or bonded strands";

    public const string NothingInTensionFact = "No reinforcement or bonded tendon is in tension";

    /// <summary>
    /// Reported when the cracked section analysis does not complete.
    /// </summary>
    public const string CouldNotCompleteFact = "Cracked section analysis did not complete";

    public const string BondedTendonCrackWidthNotImplementedFact =
        "Crack controlled by bonded post-tensioned tendons alone; crack width not implemented";

    public const string EveryEvaluatedCaseHeader = "Every evaluated case";

    public const string TransferIsItsOwnCheck =
        "Top-edge tension at transfer is a release-stage check, not this one.";

    /// <summary>
    /// Not interpolated, so "h_{c,ef}" keeps single braces; the second part's leading space follows
    /// the semicolon.
    /// </summary>
    public const string TendonsAloneInBandNotImplementedFact =
        "Bonded tendons but no tension bar within $h_{c,ef}$ of the tension face;"
        + " crack width not implemented";

    /// <summary>
    /// The term for using the publication's value itself.
    /// </summary>
    public const string AutoMode = "auto mode";

    /// <summary>
    /// Names both the value used and the cover this annex's factor would need, so the reader sees
    /// why the factor stays at 1.
    /// </summary>
    public const string CoverFactorNeedsTendonCover =
        "Table NA.7.1N value at $k_{c,cov} = 1$: the cover factor needs the tendons' "
        + "$c_{min,dur}$ (Table NA.4.5N), not checked under this national annex.";

    /// <summary>Reported when the section bars the cover path before it tries to read a cover.</summary>
    public const string CoverFactorWithoutSteel =
        "Table NA.7.1N value at $k_{c,cov} = 1$: no steel to read $c_{nom}$ from.";

    /// <summary>Reported when the path has bars to read but one of them has no concrete cover to give.</summary>
    public const string CoverFactorWithoutConcreteCover =
        "Table NA.7.1N value at $k_{c,cov} = 1$: a bar, link or tendon has no concrete cover, so "
        + "$k_{c,cov}$ is not determined and the Cover check fails.";

    /// <summary>The term for the control a designer sets against the publication.</summary>
    public const string ManualOverrideMode = "manual override";

    /// <summary>
    /// The factor's written form. Reads the check's already-resolved value beside the
    /// symbol rather than copying it, so the two cannot disagree.
    /// </summary>
    public static string HandSetCrackSafetyFactor(Var annexZeta) =>
        $"your value; the annex gives ${annexZeta.ToSymbol()} = {annexZeta.ResultValue}$";

    /// <summary>The crack width row's title on the check page.</summary>
    public static string CrackedUnderSlsHistory(string governingCase) =>
        "Cracked under SLS history (governing: " + governingCase + ")";

    /// <summary>Names the cases whose cracking could not be established.</summary>
    public static string CrackingNotEstablished(CrackingVerdict.NotEstablished verdict) =>
        "Cracking under SLS not established for " + CaseNames.EachOnce(verdict.WithheldCaseNames) + ".";

    /// <summary>Reported where the section cracked into a stage before the SLS evaluation.</summary>
    public static string CrackedInEarlierStage(string stage) =>
        "Cracked in " + stage + "; $\\sigma_{ct,max}$ taken as the cracking criterion.";

    /// <summary>
    /// The per-case form of RebarInCompressionFact: the fact's text followed by " under " and the
    /// case name, e.g. "Rebar in compression under QP1".
    /// </summary>
    public static string RebarInCompression(string loadCaseName) =>
        "Rebar in compression under " + loadCaseName;

    /// <summary>
    /// Per-case form of NoCrackControlSteelOnTensionFaceFact; its opening words match the fact's.
    /// </summary>
    public static string NoCrackControlSteelOnTensionFace(string loadCaseName) =>
        "No crack-control steel on the tension face under " + loadCaseName;

    /// <summary>
    /// The case name sits inside the fact's wording, ahead of the mid-depth clause, not at the end.
    /// </summary>
    public static string UncrackedFaceSteelBeyondMidDepth(string loadCaseName) =>
        "No SLS combination cracks the tension face under " + loadCaseName + ", and its steel lies beyond mid-depth";

    /// <summary>Names the situation and what resolves it.</summary>
    public static string CrackedFaceCarriesNoSteel(string loadCaseNames) =>
        $"The tension face cracks under {loadCaseNames} and carries no crack-control steel. "
        + $"{AddSteelAtTheFace} at that face.";

    /// <summary>
    /// Like the other facts it has no final full stop, unlike NotSizedOnACrackedBareFace, which is
    /// a sentence.
    /// </summary>
    public static string CrackedEarlierOnABareFaceFact(CrackTensionFace face, string stage) =>
        $"The {TensionFaceWord(face)} cracked in {stage} and carries no crack-control steel";

    /// <summary>The reason each of this stage's unit rows carries instead of a width.</summary>
    public static string NotSizedOnACrackedBareFace(CrackTensionFace face, string stage) =>
        $"Not sized: the {TensionFaceWord(face)} cracked in {stage} and carries no crack-control steel.";

    /// <summary>
    /// The crack width stage's row, which names why no steel strain
    /// exists to read.
    /// </summary>
    public static string NotSizedOnACrackedBareFaceWhy(CrackTensionFace face, string stage) =>
        $"Not sized: the {TensionFaceWord(face)} cracked in {stage}, and no bar or bonded strand within "
        + "h/2 of it is in tension, "
        + $"so EC2 7.3.4 has no steel strain to read a crack width from. {stage} reports the cracking.";

    /// <summary>
    /// Per-case form of NothingInTensionFact.
    /// </summary>
    public static string NothingInTension(string loadCaseName) =>
        "No reinforcement or bonded tendon is in tension under " + loadCaseName;

    /// <summary><c>"top face"</c> or <c>"bottom face"</c>.</summary>
    public static string TensionFaceWord(CrackTensionFace face) => FaceWord(face) + " face";

    /// <summary>
    /// Every face word in this class passes through here; Top gives "top" and TensionFaceWord gives
    /// "top face". Any other CrackTensionFace value throws SwitchExpressionException.
    /// </summary>
    private static string FaceWord(CrackTensionFace face) => face switch
    {
        CrackTensionFace.Top    => "top",
        CrackTensionFace.Bottom => "bottom",
    };

    /// <summary>Says which face a limiter's width is measured from.</summary>
    public static string FaceOnRow(CrackTensionFace face, string crackWidth, string loadCaseName)
        => $"{FaceWord(face)} {crackWidth} ({loadCaseName})";

    /// <summary>The face a limiter did not size.</summary>
    public static string FaceNotInTensionOnRow(CrackTensionFace face)
        => FaceWord(face) + ": no case in tension";

    /// <summary>The checked width's row naming.</summary>
    public static string FaceSizedUnder(CrackTensionFace face, string crackWidth, string loadCaseName)
        => $"{TensionFaceWord(face)} {crackWidth} under {loadCaseName}";

    /// <summary>Names the face a limiter's width cannot come from.</summary>
    public static string NoCasePutsFaceInTension(CrackTensionFace face)
        => "no case puts the " + TensionFaceWord(face) + " in tension";

    /// <summary>The load case an answer was measured under, with the edge that answer is about.</summary>
    public static string CaseOnFace(string loadCaseName, CrackTensionFace face)
        => loadCaseName + ", " + TensionFaceWord(face);

    /// <summary>
    /// combinationWord fills the gap, e.g. "characteristic" gives "No tensile rebar stress in any
    /// characteristic case".
    /// </summary>
    public static string NoTensileRebarStress(string combinationWord) =>
        "No tensile rebar stress in any " + combinationWord + " case";

    /// <summary>
    /// The case names appear in parentheses in the middle of the sentence, so a list reads as it is
    /// passed in.
    /// </summary>
    public static string BondedTendonCrackWidthNotImplemented(string caseNames) =>
        "The section is cracked under SLS with the crack controlled by bonded tendons alone ("
        + caseNames + "), and $w_k$ from the tendon stress variation is not implemented for bonded post-tensioning.";

    public static string TendonsAloneInBandNotImplemented(string caseNames) =>
        "Under " + caseNames + " the tension bars lie deeper than $h_{c,ef}$ and only bonded tendons lie within it; "
        + "$w_k$ for that state is not implemented.";

    /// <summary>
    /// For when no case completed; CouldNotCompleteFor names the cases that did not.
    /// </summary>
    public static string CouldNotCompleteForAnyCase(string combinationWord) =>
        "The cracked section analysis could not be completed for any " + combinationWord + " case.";

    public static string CouldNotCompleteFor(string caseNames) =>
        "The cracked section analysis could not be completed for " + caseNames + ".";

    /// <summary>
    /// mode is expected to be AutoMode or ManualOverrideMode, giving e.g. "(exposure class XC3,
    /// auto mode)".
    /// </summary>
    public static string MaximumAllowableCrackWidthHeader(object exposureClass, string mode) =>
        $"Maximum allowable crack width (exposure class {exposureClass}, {mode})";

    public static string NoMaximumAllowableCrackWidthHeader(object exposureClass) =>
        $"No maximum allowable crack width (exposure class {exposureClass})";

    /// <summary>
    /// Always in auto mode; the verification note follows the closing parenthesis.
    /// </summary>
    public static string MaximumAllowableCrackWidthBesideDecompressionHeader(object exposureClass) =>
        MaximumAllowableCrackWidthHeader(exposureClass, AutoMode) + ", verified by the Crack width check";

    /// <summary>The header naming the combination a case was evaluated under.</summary>
    public static string CombinationHeader(LimitState evaluated) =>
        !evaluated.IsSls()
            ? EvaluatedCombinationProjection.Word(evaluated) + " combination"
            : "SLS " + EvaluatedCombinationProjection.Word(evaluated).ToLowerInvariant() + " combination";

    /// <summary>
    /// Appends the face in parentheses, e.g. "… combination (bottom face)".
    /// </summary>
    public static string CombinationHeaderOnFace(LimitState evaluated, CrackTensionFace face) =>
        CombinationHeader(evaluated) + " (" + TensionFaceWord(face) + ")";
}
