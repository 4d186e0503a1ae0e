using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The core section check engine. The actual calculations that turn a <see cref="SectionCheckInput"/> into a list of <see cref="DesignCheckResult"/>, for every design check type.
/// </summary>
public static partial class SectionCheckEngine
{
    #region One member's family of checks

    /// <summary>
    /// EN 1992-1-2 tabulated fire resistance, read by the family of tables that fits the section's fire outline.
    /// </summary>
    internal static IEnumerable<DesignCheckResult> CalculateFireChecks(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        var column = new FireRow("Fire resistance, column", HasTable: true);
        // A copy of the column row with the same heading and HasTable set to false; `with` leaves
        // column itself unchanged.
        var noColumnTable = column with { HasTable = false };
        var beam = new FireRow("Fire resistance, beam", HasTable: true);
        var wall = new FireRow("Fire resistance, wall", HasTable: true);

        // The switch has no discard arm, so an outline not listed throws SwitchExpressionException
        // at run time rather than yielding no fire results. Each arm pairs the check types it
        // reports with a function that builds the rows for a given class. A rectangular wall is
        // read from both the wall table and the exposed-wall table, and a rectangle and a circle
        // share the column tables. I-girders and drawn outlines get a single declining message
        // instead of rows.
        var family = basis.Project.FireSection.Value.Outline switch
        {
            FireOutline.RectangularWall r => new FireFamily([.. BeamFireChecks, .. WallFireChecks],
                @class => [CalculateBeamFireCheck(basis, rich, BeamFireOutline.Rectangle(r.Width, r.Height), wall, @class, ct),
                           CalculateRectangularWallFireCheck(basis, rich, r, @class, ct)]),

            FireOutline.Rectangle r => new FireFamily([.. BeamFireChecks, .. ColumnFireChecks],
                @class => [CalculateBeamFireCheck(basis, rich, BeamFireOutline.Rectangle(r.Width, r.Height), column, @class, ct),
                           CalculateColumnFireCheck(basis, rich, ColumnFireOutline.Rectangle(r.Width, r.Height), beam, @class, ct)]),

            // Table 5.5 reads a beam's width b, which a circle has none of; its column is read from the tables.
            FireOutline.Circle c => new FireFamily([.. BeamFireChecks, .. ColumnFireChecks],
                @class => [CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.FireBeamAxisDistance)
                               .NotImplemented("Not verified: Table 5.5 reads the width b of a beam, and a circle has none."),
                           CalculateColumnFireCheck(basis, rich, ColumnFireOutline.Circle(c.Diameter), beam, @class, ct)]),

            FireOutline.TSection t => new FireFamily([.. BeamFireChecks, .. ColumnFireChecks],
                @class => [CalculateBeamFireCheck(basis, rich, BeamFireOutline.TSection(t), noColumnTable, @class, ct)]),

            FireOutline.InvertedT i => new FireFamily([.. BeamFireChecks, .. ColumnFireChecks],
                @class => [CalculateBeamFireCheck(basis, rich, BeamFireOutline.InvertedT(i), noColumnTable, @class, ct)]),

            FireOutline.SlabStrip s => new FireFamily([.. SlabStripFireChecks, .. WallFireChecks],
                @class => [CalculateSlabStripFireThicknessCheck(basis, rich, s, @class),
                           CalculateSlabStripFireAxisDistanceCheck(basis, rich, s, @class, ct),
                           CalculateSlabStripWallFireCheck(basis, rich, s, @class, ct)]),

            FireOutline.HollowCore h => new FireFamily(HollowCoreFireChecks, @class => HollowCoreFireRows(basis, rich, h.Plank, @class, ct)),

            // The a_eff and d_eff of a bottom flange are not computed yet, so the check is declined.
            FireOutline.IGirder => Declined("Not verified: a bottom flange needs $d_{eff}$ and $a_{eff}$ by EN 1992-1-2 §5.6.1(5)-(6), which are not evaluated."),

            FireOutline.CustomOutline => Declined("Not verified: Tables 5.5 and 5.6 read the width of a section in EN 1992-1-2 Figure 5.4 (§5.6.1(3)), and a drawn outline has none."),
        };

        // A declined outline answers its beam row with the reason alone.
        FireFamily Declined(string reason) => new(BeamFireChecks, _ =>
            [CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.FireBeamAxisDistance).NotImplemented(reason)]);

        // This method is an iterator, so the outline switch above runs only when the caller first
        // enumerates. Any exception from it surfaces at that point, not at the call.
        foreach (var result in FireRows(basis, rich, family.Types, family.Rows))
            yield return result;
    }

    #endregion

    #region CalculateHollowCoreEn1168Checks

    /// <summary>EN 1168 web shear and, for a pre-tensioned plank, spalling.</summary>
    internal static IEnumerable<DesignCheckResult> CalculateHollowCoreEn1168Checks(SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct)
    {
        // A project without a plank yields an empty sequence, so neither web shear nor spalling is
        // reported.
        var plank = input.Project.Plank.Value;
        if (plank is null)
            yield break;

        // When a plank is present, web shear is always the first result. A topping switches it to
        // the topped variant of the check.
        yield return input.Project.Topping is null
            ? CalculateHollowCoreWebShearCheck(input, rich, plank, ct)
            : CalculateHollowCoreToppedWebShearCheck(input, rich, plank, ct);

        // Spalling is checked for a pre-tensioned plank only.
        var isPreTensioned = input.Project.Tensioning switch
        {
            TendonTensioning.PreTensioned => true,
            TendonTensioning.PostTensionedBonded or TendonTensioning.PostTensionedUnbonded => false,
        };

        // The tensioning switch above has no discard arm, so an unlisted tensioning kind throws. A
        // pre-tensioned plank without prestress data yields only the web shear result.
        if (isPreTensioned && input.Prestress is { } prestress)
            yield return CalculateHollowCoreSpallingCheck(input, rich, plank, prestress);
    }

    #endregion

    private enum ReinforcementLimitStatus
    {
        PerCase = 0,
        NetCompression = 1,
        NoCaseData = 2,
    }
}
