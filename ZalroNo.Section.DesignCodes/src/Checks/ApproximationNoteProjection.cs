namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The projection that decides whether a check result carries the disclaimer that the section is not symmetric about the
/// horizontal axis, and that joins that disclaimer onto the per-check explanation to form a single <c>note</c> field. The
/// note records that the web width <c>bw</c> and the effective depth <c>d</c> are measured about the horizontal axis.
/// </summary>
public static class ApproximationNoteProjection
{
    /// <summary>
    /// Whether a result of this type reads <c>bw</c> or <c>d</c> about the horizontal axis, so that the disclaimer
    /// belongs on it. Shear, torsion, and the checks about them are projected, together with the detailing check on
    /// stirrups; all other check types are not.
    /// </summary>
    public static bool ReadsTheSectionAboutTheHorizontalAxis(DesignCheckType type) => type switch
    {
        DesignCheckType.UlsShear => true,
        DesignCheckType.UlsShearTorsionInteraction => true,
        DesignCheckType.UlsTorsionLinks => true,
        DesignCheckType.DetailingStirrups => true,
        DesignCheckType.UlsLongitudinalChordAdequacy => true,
        DesignCheckType.HollowCoreWebShear => true,
        DesignCheckType.HollowCoreToppingShearTension => true,
        DesignCheckType.FireShearAtSupport => true,
        _ => false,
    };

    /// <summary>
    /// The disclaimer a check result carries, or <c>null</c> for a section whose bending axes are not coupled or for a
    /// result that reads no <c>bw</c> and <c>d</c>. This is the <b>explanation only</b>; the phrasing <i>measured about the
    /// horizontal axis</i> is joined on by <see cref="WithMechanism"/>.
    /// </summary>
    public static string? For(DesignCheckType type, bool sectionHasCoupledBendingAxes) =>
        !sectionHasCoupledBendingAxes || !ReadsTheSectionAboutTheHorizontalAxis(type)
            ? null
            : "This section is not symmetric about the horizontal axis, so this result is approximate.";

    /// <summary>
    /// The single <c>note</c> field: without an approximation note, the detail note as it is; otherwise the detail note
    /// followed by the statement that the web width <c>bw</c> and the effective depth <c>d</c> are measured about the
    /// horizontal axis. A <c>null</c> detail note with an approximation note yields that statement alone.
    /// </summary>
    public static string? WithMechanism(string? detailNote, string? approximationNote) =>
        approximationNote is null
            ? detailNote
            : detailNote is not null
                ? detailNote + " The web width $b_w$ and the effective depth $d$ are measured about the horizontal axis."
                : "The web width $b_w$ and the effective depth $d$ are measured about the horizontal axis.";
}
