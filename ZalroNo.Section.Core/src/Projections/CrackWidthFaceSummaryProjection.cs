using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The face-by-face summary of a crack-width settlement, <b>Crack w_k</b>'s widest-width
/// rows as one line: the widest width on the bottom and the top, and which case put
/// it there.
/// <para>
/// It restates each case's own answer and composes no verdict. Both
/// <see cref="CrackWidthFaceSummaryProjection.Compute"/> and
/// <see cref="CrackWidthFaceSummaryProjection.Sentence"/> read the same widest-width rows,
/// from the check type and the cases it holds, so their lines cannot drift.
/// </para>
/// </summary>
public static class CrackWidthFaceSummaryProjection
{
    /// <summary>
    /// The line, or none for any check but the characteristic one, a settlement of
    /// fewer than two cases, or one with a case that was not sized.
    /// <para>
    /// A case that places a face in compression contributes no reading to that face.
    /// </para>
    /// </summary>
    public static string? Compute(
        DesignCheckType checkType,
        ImmutableList<CrackWidthCaseOutcome> cases,
        bool sectionIsPrestressed)
    {
        // Both public methods start from this one sweep, so the line and the sentence name the
        // same widths and cases; null here means no summary at all.
        var widest = WidestPerFace(checkType, cases);
        if (widest is null) return null;

        // Readings come bottom then top, so the line always lists the bottom face first.
        var sentence = string.Join(", ", widest.Select(face
            => face.Widest is { } sized
                ? CrackWidthCopy.FaceOnRow(face.Face, sized.W_k.ResultPlainText, sized.LoadCaseName)
                : CrackWidthCopy.FaceNotInTensionOnRow(face.Face)));

        // An unprestressed section has no release-stage settlement to point at: say
        // nothing rather than send the reader to a row that is not there.
        return TopIsUncracked(widest) && sectionIsPrestressed
            ? sentence + ". Top-edge tension at transfer is a release-stage check, not this one."
            : sentence;
    }

    /// <summary>
    /// The same widest-width rows as <see cref="Compute"/>, said as one capitalised
    /// sentence, and none where <see cref="Compute"/> has nothing to say.
    /// </summary>
    public static string? Sentence(
        DesignCheckType checkType,
        ImmutableList<CrackWidthCaseOutcome> cases,
        bool sectionIsPrestressed)
    {
        var widest = WidestPerFace(checkType, cases);
        if (widest is null) return null;

        var sentence = string.Join("; ", widest.Select(face
            => face.Widest is { } sized
                ? CrackWidthCopy.FaceSizedUnder(face.Face, sized.W_k.ResultPlainText, sized.LoadCaseName)
                : CrackWidthCopy.NoCasePutsFaceInTension(face.Face)));

        // WidestPerFace returns both faces whenever it returns any, so there is text to index.
        // Only the first character is raised, and the closing full stop is added here.
        var sentenceCased = char.ToUpperInvariant(sentence[0]) + sentence[1..] + ".";

        // An unprestressed section names no release-stage settlement to point at; an
        // uncracked top and a prestressed section together place the transfer notice
        // after the sentence.
        return TopIsUncracked(widest) && sectionIsPrestressed
            ? sentenceCased + " Top-edge tension at transfer is a release-stage check, not this one."
            : sentenceCased;
    }

    /// <summary>
    /// Whether neither settled case puts the top in tension, the condition under which the
    /// prestressed notice accompanies the sentence.
    /// </summary>
    private static bool TopIsUncracked(IReadOnlyList<FaceReading> widest)
        => widest.Single(face => face.Face == CrackTensionFace.Top).Widest is null;

    /// <summary>
    /// The widest width on each tension face, swept across every settled case, or
    /// <c>null</c> when the summary has no grounds to stand on.
    /// </summary>
    private static IReadOnlyList<FaceReading>? WidestPerFace(
        DesignCheckType checkType, ImmutableList<CrackWidthCaseOutcome> cases)
    {
        // Only the crack-width check gets a summary; every other check type yields none.
        if (checkType != DesignCheckType.SlsCrackWidth) return null;
        // The pattern also turns away a null list, and a single case gives nothing to compare
        // across.
        if (cases is not { Count: >= 2 }) return null;

        // A case that was not sized leaves the summary without grounds; a settled case
        // contributes no width.
        var perCase = cases
            .Select(outcome => outcome.Match(
                (CrackWidthCaseOutcome.Computed computed) => new[]
                {
                    new SizedCase(computed.Face, computed.Result.W_k, computed.LoadCaseName),
                },
                (CrackWidthCaseOutcome.ComputedWithoutLimit computed) => new[]
                {
                    new SizedCase(computed.Face, computed.Result.W_k, computed.LoadCaseName),
                },
                (CrackWidthCaseOutcome.Settled _) => [],
                (CrackWidthCaseOutcome.NotSized _) => default(SizedCase[])
            ))
            .ToList();

        // NotSized maps to a null array and Settled to an empty one, so one unsized case cancels
        // the whole summary while settled cases only add no width.
        if (perCase.Contains(null)) return null;

        var sized = perCase.SelectMany(cs => cs!).ToList();
        // When every case is settled, neither face has a width, so there is nothing to summarise.
        if (sized.Count == 0) return null;

        // MaxBy over no rows gives null for this record type, which reads as a face no case puts
        // in tension. Widths compare in millimetres, and on a tie the earlier case in the list is
        // kept.
        return new[] { CrackTensionFace.Bottom, CrackTensionFace.Top }
            .Select(face => new FaceReading(face, sized
                .Where(c => c.Face == face)
                .MaxBy(c => c.W_k.Value.Millimeters))!)
            .ToList();
    }

    /// One face's widest-width reading across the analysed cases.
    private sealed record FaceReading(CrackTensionFace Face, SizedCase? Widest);

    /// One case's width sized on a tension face, its result plus the case's name.
    private sealed record SizedCase(
        CrackTensionFace Face,
        CalcValue<Length> W_k,
        string LoadCaseName);
}
